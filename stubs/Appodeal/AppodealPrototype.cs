// Stand-in for the Appodeal prototype namespace: the game only imports it.
namespace AppodealPrototype
{
    public static class ImportOnly
    {
    }
}

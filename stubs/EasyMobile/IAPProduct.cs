// Stand-in for the EasyMobile IAP product: one entry of the catalog file EM_Settings.json.
namespace EasyMobile
{
    public class IAPProduct
    {
        public string Name { get; internal set; }
        public string Id { get; internal set; }
        public string Description { get; internal set; }
        public string Price { get; internal set; }
    }
}

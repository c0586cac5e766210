// Stand-in for the PathologicalGames pool manager: only the scene-wide instance the game hands around.
using UnityEngine;

namespace PathologicalGames
{
    public class PoolManager : MonoBehaviour
    {
        public static PoolManager instance;

        private void Awake()
        {
            instance = this;
        }
    }
}

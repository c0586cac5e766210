// Stand-in for the EasyMobile saved game handle: the name and state of one cloud save.
using System;

namespace EasyMobile
{
    public class SavedGame
    {
        public string Name { get; internal set; }
        public bool IsOpen { get; internal set; }
        public TimeSpan TotalPlayedTime { get; internal set; }
        public string Description { get; internal set; }
    }
}

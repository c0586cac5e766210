// Stand-in for the EasyMobile saved game update: the description and played time a write sets.
using System;

namespace EasyMobile
{
    public class SavedGameInfoUpdate
    {
        /// <summary>Null when the write leaves the description unchanged.</summary>
        public string UpdatedDescription { get; private set; }
        /// <summary>Null when the write leaves the played time unchanged.</summary>
        public TimeSpan? UpdatedPlayedTime { get; private set; }

        /// <summary>The game ignores the return values, so each call changes the builder itself.</summary>
        public class Builder
        {
            string strDescription;
            TimeSpan? timespanPlayed;

            public Builder WithUpdatedDescription(string strNewDescription)
            {
                strDescription = strNewDescription;
                return this;
            }

            public Builder WithUpdatedPlayedTime(TimeSpan timespanNewPlayedTime)
            {
                timespanPlayed = timespanNewPlayedTime;
                return this;
            }

            public SavedGameInfoUpdate Build()
            {
                return new SavedGameInfoUpdate { UpdatedDescription = strDescription, UpdatedPlayedTime = timespanPlayed };
            }
        }
    }
}

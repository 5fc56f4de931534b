/*
 * Keeps a save counter for user settings metadata. Each save increments Nounce, and comparing two
 * counters decides which metadata is older. CopyFrom takes over the other counter.
 */
using TaldaRio;

namespace TaldaRio.Settings
{
    [Setting(true)]
    public class UserSettingsMetaData : MetaData<UserSettingsMetaData>
    {
        [HashableField("nounce", 0, "Nounce")]
        private int _nounce = 0;
        public int Nounce
        {
            get { return _nounce; }
            set { _nounce = value; }
        }

        /// <summary>
        /// Changes alone leave the counter untouched; only saves move it.
        /// </summary>
        public override void NotifySettingsChanged(ISettingsGroup settings)
        {   
        }

        public override void NotifySettingsSaved()
        {
            ++Nounce;
        }

        public override bool IsOlderThen(UserSettingsMetaData other)
        {
            // Equal counters count as older: with this at 3 and other at 3 it returns true, with
            // other at 2 false, and with null other false.
            return ((other != null) && (other.Nounce >= Nounce));
        }

        public override void CopyFrom(UserSettingsMetaData other)
        {
            Nounce = other.Nounce;
        }
    }
}

using Velletra.Base.Collections;
using Velletra.Base.Settings;

namespace Velletra.Base.Math
{
    /// <summary>
    /// Reference-counted flag that stays set until every Set has a matching Unset. IsSetSetting
    /// mirrors IsSet after each call.
    /// </summary>
    public class CountedBool
    {
        public IReadonlySetting<bool> IsSetSetting = new Setting<bool>(false);
        
        private uint count;

        public bool IsSet => count != 0;

        /// <summary>
        /// Set the bool, if the bool is already set it will just increase the count.
        /// Returns true if the value is newly set.
        /// </summary>
        public bool Set()
        {
            count++;
            (IsSetSetting as Setting<bool>).Value = count != 0;
            return count == 1;
        }

        /// <summary>
        /// Unset the bool, if the bool is set it will just decrease the set count
        /// Returns true if the value is newly unset.
        /// </summary>
        /// <returns></returns>
        public bool Unset()
        {
            // An unmatched Unset leaves the count at 0 instead of wrapping the uint, and it still
            // returns true.
            if (count > 0)
                count--;
            (IsSetSetting as Setting<bool>).Value = count != 0;
            return count == 0;
        }

        /// <summary>
        /// Clears all outstanding Sets at once and always returns false.
        /// </summary>
        public bool ForceUnset()
        {
            count = 0;
            (IsSetSetting as Setting<bool>).Value = false;
            return false;
        }
    }
}

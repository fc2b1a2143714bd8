using System.Collections.ObjectModel;

namespace WAFramework
{
    public static class Util
    {
        /// <summary>
        /// The preset of a list that has the id of the given one
        /// </summary>
        /// <param name="presets">the list</param>
        /// <param name="preset">the preset to look for</param>
        /// <returns>the preset in the list, or null when the list does not hold it</returns>
        public static Preset SelectPresetInList(Collection<Preset> presets, Preset preset)
        {
            if (presets == null || preset == null)
            {
                return null;
            }
            foreach (Preset item in presets)
            {
                if (item.Id == preset.Id)
                {
                    return item;
                }
            }
            return null;
        }
    }
}

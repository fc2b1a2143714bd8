using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace WAFramework
{
    /// <summary>
    /// Who made a preset
    /// </summary>
    public enum PresetCreator
    {
        User,
        Predefined,
        Vendor
    }

    /// <summary>
    /// Name, author and description of a preset
    /// </summary>
    public class PresetMetadata
    {
        public string Name { get; set; }

        public string Author { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// A set of values of a component; presets reference other presets by semantic (Semantics.LAYOUT, Semantics.BORDER...).
    /// </summary>
    public class Preset
    {
        public Preset()
        {
            Id = Guid.NewGuid();
            Metadata = new PresetMetadata();
            References = new Dictionary<string, Collection<Preset>>();
        }

        public Guid Id { get; set; }

        public PresetMetadata Metadata { get; set; }

        /// <summary>
        /// The presets this one uses, by semantic
        /// </summary>
        public IDictionary<string, Collection<Preset>> References { get; set; }

        public bool IsTemporary { get; set; }

        public bool IsDefault { get; set; }

        public PresetCreator Creator { get; set; }

        public string VendorName { get; set; }

        /// <summary>
        /// Adds a referenced preset under a semantic
        /// </summary>
        /// <param name="semantic">the semantic of the reference</param>
        /// <param name="preset">the referenced preset</param>
        public void AddReference(string semantic, Preset preset)
        {
            Collection<Preset> presets;
            if (!References.TryGetValue(semantic, out presets))
            {
                presets = new Collection<Preset>();
                References.Add(semantic, presets);
            }
            presets.Add(preset);
        }

        /// <summary>
        /// Removes a referenced preset from a semantic
        /// </summary>
        /// <param name="semantic">the semantic of the reference</param>
        /// <param name="preset">the referenced preset</param>
        public void RemoveReference(string semantic, Preset preset)
        {
            Collection<Preset> presets;
            if (References.TryGetValue(semantic, out presets))
            {
                presets.Remove(preset);
            }
        }
    }
}

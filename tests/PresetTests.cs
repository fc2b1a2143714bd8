using System.Collections.ObjectModel;
using WAFramework;
using Xunit;

namespace Tests
{
    public class PresetTests
    {
        [Fact]
        public void ReferencesAreAddedAndRemovedBySemantic()
        {
            Preset profile = new Preset();
            Preset first = new Preset();
            Preset second = new Preset();

            profile.AddReference(Semantics.LAYOUT, first);
            profile.AddReference(Semantics.LAYOUT, second);
            profile.RemoveReference(Semantics.LAYOUT, first);
            profile.RemoveReference(Semantics.BORDER, second);

            Assert.False(profile.References.ContainsKey(Semantics.BORDER));
            Assert.Equal(new[] { second }, profile.References[Semantics.LAYOUT]);
        }

        [Fact]
        public void SelectPresetInListFindsThePresetWithTheSameId()
        {
            Preset border = new Preset();
            Preset copy = new Preset() { Id = border.Id };
            Collection<Preset> presets = new Collection<Preset>() { new Preset(), border };

            Assert.Same(border, Util.SelectPresetInList(presets, copy));
            Assert.Null(Util.SelectPresetInList(presets, new Preset()));
        }
    }
}

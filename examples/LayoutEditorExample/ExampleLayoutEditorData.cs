using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using LayoutEditor;
using NovaPDFComponent.BordersComponentNamespace;
using NovaPDFComponent.ContentComponentNamespace;
using NovaPDFComponent.ImageWatermarksComponentNamespace;
using NovaPDFComponent.LayoutComponentNamespace;
using NovaPDFComponent.OverlaysComponentNamespace;
using NovaPDFComponent.SignaturesComponentNamespace;
using NovaPDFComponent.TextWatermarksComponentNamespace;
using NovaPDFUtils.NovaUtil;
using WAFramework;

namespace LayoutEditorExample
{
    /// <summary>
    /// The host's data for the editor, kept in memory: a profile holding the page content, and one preset of each
    /// kind (text watermark, image watermark, overlay, signature, border) to place on it.
    /// </summary>
    public class ExampleLayoutEditorData : ILayoutEditorData
    {
        private const string OEMID = "novaPDF";
        private readonly string _filesPath;
        private readonly Preset _profile;
        private readonly Dictionary<Guid, Collection<Preset>> _presets = new Dictionary<Guid, Collection<Preset>>();

        public ExampleLayoutEditorData(string filesPath)
        {
            _filesPath = filesPath;
            string image = Path.Combine(filesPath, "DefaultFiles", "default.png");

            _profile = new Preset();
            _profile.Metadata.Name = "Example profile";
            ContentPreset content = new ContentPreset();
            content.AddReference(Semantics.LAYOUT, new LayoutsPreset() { ZIndex = -1 });
            _profile.AddReference(Semantics.CONTENT, content);

            AddPreset("fc4a8291e1c94448b8d8152445009d12", "Confidential", new TextWatermarksPreset() { Text = "CONFIDENTIAL", TextColor = "#80FF0000" });
            AddPreset("6a75c3ba38b04ed497b18610cfe74bac", "Logo", new ImageWatermarksPreset() { ImageFile = image, Location = LocationType.LOCAL });
            AddPreset("19065584fe214478a84b4b92f8732e4e", "Letterhead", new OverlaysPreset());
            AddPreset("b031158d12e74a5482d595420e73a321", "Signature", new SignaturesPreset() { ImageFileName = image, ImageLocation = LocationType.LOCAL });
            AddPreset("11A38B979DAC4220807B107F3B313ACE", "Blue border", new BordersPreset() { BorderWidth = 500, BorderColor = "#FF0000FF" });

            // the forms list of the printer, read by Form.GetAvailableForms (no printer here, so no printer ID in its name)
            Directory.CreateDirectory(filesPath + OEMID);
            File.WriteAllLines(filesPath + OEMID + "\\.nps", new string[]
            {
                "False;True;1;Letter;Letter;215900;279400;0;0;0;0",
                "False;True;9;A4;A4;210000;297000;0;0;0;0",
                "False;True;11;A5;A5;148000;210000;0;0;0;0"
            });
        }

        private void AddPreset(string component, string name, Preset preset)
        {
            preset.Metadata.Name = name;
            preset.Metadata.Author = "Example";
            preset.Metadata.Description = name;
            _presets[new Guid(component)] = new Collection<Preset>() { preset };
        }

        public Preset GetCurrentProfile()
        {
            return _profile;
        }

        public Collection<Preset> GetPresetsForComponent(Guid guid)
        {
            return _presets.ContainsKey(guid) ? _presets[guid] : new Collection<Preset>();
        }

        public void SendObjectRequest(Guid component, Preset preset, bool createNew, string semanticPath)
        {
            // a product opens the component's own editor here
            MessageBox.Show((createNew ? "New " : "Edit ") + semanticPath + (preset != null ? ": " + preset.Metadata.Name : string.Empty), "Layout editor example");
        }

        public Preset RequestNewContextualPreset(string semanticPath)
        {
            return new LayoutsPreset();
        }

        public Preset LoadPresetById(Guid id)
        {
            // the components' presets and the profile's content preset
            foreach (Collection<Preset> presets in _presets.Values.Concat(new[] { _profile.References[Semantics.CONTENT] }))
            {
                foreach (Preset preset in presets)
                {
                    if (preset.Id == id)
                    {
                        // a fresh copy, as loaded from the presets store
                        Preset copy = (Preset)Activator.CreateInstance(preset.GetType());
                        foreach (System.Reflection.PropertyInfo property in preset.GetType().GetProperties())
                        {
                            if (property.CanWrite && property.Name != "References")
                            {
                                property.SetValue(copy, property.GetValue(preset));
                            }
                        }
                        copy.Metadata = new PresetMetadata() { Name = preset.Metadata.Name, Author = preset.Metadata.Author, Description = preset.Metadata.Description };
                        return copy;
                    }
                }
            }
            return null;
        }

        public Dictionary<string, AtomBehavior> GetRestrictions(string semanticPath)
        {
            // nothing restricted
            return new Dictionary<string, AtomBehavior>();
        }

        public string GetPrinterName()
        {
            return "novaPDF 8";
        }

        public string GetOEMID()
        {
            return OEMID;
        }

        public string GetFilesPath()
        {
            return _filesPath;
        }

        public LocationType GetServiceLocation()
        {
            return LocationType.LOCAL;
        }

        public void RegisterComponentToGlobal(Component component)
        {
        }

        public void SetPredefinedSelectedValue(string value)
        {
        }

        public void SetUserInteractionValue(bool isUserInteraction)
        {
        }

        public string GetLicFeature(LicFeatureType featureType)
        {
            // the example has no licence: no licensed feature (the profile starts with the content only)
            return "0";
        }
    }
}

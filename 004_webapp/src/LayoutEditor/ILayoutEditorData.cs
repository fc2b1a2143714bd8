/*
 * Declares what the layout editor asks of its host: the current profile, preset lookup, loading
 * and requests, per-path restrictions, printer, OEM, file-path and service-location details,
 * component registration, and licence feature queries. The interface itself holds no state, so
 * every value comes from whichever class implements it.
 */
using NovaPDFUtils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using WAFramework;

namespace LayoutEditor
{
    public interface ILayoutEditorData
    {
        Preset GetCurrentProfile();

        Collection<Preset> GetPresetsForComponent(Guid guid);
        void SendObjectRequest(Guid component, Preset preset, bool createNew, string semanticPath);

        Preset RequestNewContextualPreset(string semanticPath);

        Preset LoadPresetById(Guid id);

        Dictionary<string, AtomBehavior> GetRestrictions(string semanticPath);

        string GetPrinterName();

        string GetOEMID();
        string GetFilesPath();
        NovaPDFUtils.NovaUtil.LocationType GetServiceLocation();
        void RegisterComponentToGlobal(Component component);

        void SetPredefinedSelectedValue(string value);

        void SetUserInteractionValue(bool isUserInteraction);

        string GetLicFeature(LicFeatureType featureType);
    }

    /// <summary>
    /// Selects the feature that GetLicFeature returns a string for.
    /// </summary>
    public enum LicFeatureType
    {
        ImageWatermark,
        TextWatermark,
        Overlay,
        Signature,
        FileCertificate,
        SystemCertificate
    }
}

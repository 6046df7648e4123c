/*
 * Maps each named field of cyvivanConnectState to a string key and back. GetAllStates yields the
 * twelve supported keys in the same order as the switch cases of GetItemState and SetItemState.
 * Stats objects and dates go through ServiceStack's ToJson and FromJson, while VendorId passes
 * through as plain text.
 */
using ServiceStack;
using System;
using System.Collections.Generic;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Converts the stored status entries of a cyvivanConnectState to and from text, one entry per
    /// key.
    /// </summary>
    public static class ItemStateExtensions
    {
        /// <summary>
        /// Ignores the state argument and yields a fixed list. A key added to the switches below
        /// must also be added here to be enumerated.
        /// </summary>
        public static IEnumerable<string> GetAllStates(this cyvivanConnectState state)
        {
            yield return "LastFullContactStats";
            yield return "LastDiffContactStats";
            yield return "LastFullExportStats";
            yield return "LastDiffExportStats";
            yield return "LastStatusExportStatus";
            yield return "LastDiffStatusExportStatus";
            yield return "LastFullImageExportStatus";
            yield return "LastDiffImageExportStatus";
            yield return "LastMailCheck";
            yield return "LastMailSent";
            yield return "LastOrder";            
            yield return "VendorId";
        }
        public static string GetItemState(this cyvivanConnectState state, string key)
        {
            // Stats entries use ?., so an unset entry returns null rather than JSON text. The
            // three dates are serialized without a null check.
            switch (key)
            {
                case "LastFullContactStats":
                    return state.LastFullContactStats?.ToJson();

                case "LastDiffContactStats":
                    return state.LastDiffContactStats?.ToJson();

                case "LastFullExportStats":
                    return state.LastFullExportStats?.ToJson();

                case "LastDiffExportStats":
                    return state.LastDiffExportStats?.ToJson();

                case "LastStatusExportStatus":
                    return state.LastStatusExportStatus?.ToJson();

                case "LastDiffStatusExportStatus":
                    return state.LastDiffStatusExportStatus?.ToJson();

                case "LastFullImageExportStatus":
                    return state.LastFullImageExportStatus?.ToJson();

                case "LastDiffImageExportStatus":
                    return state.LastDiffImageExportStatus?.ToJson();

                case "LastMailCheck":
                    return state.LastMailCheck.ToJson();

                case "LastMailSent":
                    return state.LastMailSent.ToJson();

                case "LastOrder":
                    return state.LastOrder.ToJson();

                // Returned as is, not JSON-encoded, which matches SetItemState storing it without
                // parsing.
                case "VendorId":
                    return state.VendorId;

                // Unknown keys throw here, whereas SetItemState ignores them.
                default:
                    throw new NotSupportedException($"Key '{key}' is not supported.");
            }
        }

        public static void SetItemState(this cyvivanConnectState state, ItemStates itemState)
        {
            // There is no default case, so an unknown key leaves the state unchanged without an
            // error.
            switch (itemState.Key)
            {
                case "LastFullContactStats":
                    // Each key must be read back as the type GetItemState wrote: contact stats,
                    // course export stats or image stats.
                    state.LastFullContactStats = itemState.Value.FromJson<ContactExportStats>();
                    break;

                case "LastDiffContactStats":
                    state.LastDiffContactStats = itemState.Value.FromJson<ContactExportStats>();
                    break;

                case "LastFullExportStats":
                    state.LastFullExportStats = itemState.Value.FromJson<CourseExportStats>();
                    break;

                case "LastDiffExportStats":
                    state.LastDiffExportStats = itemState.Value.FromJson<CourseExportStats>();
                    break;

                case "LastStatusExportStatus":
                    state.LastStatusExportStatus = itemState.Value.FromJson<CourseExportStats>();
                    break;

                case "LastDiffStatusExportStatus":
                    state.LastDiffStatusExportStatus = itemState.Value.FromJson<CourseExportStats>();
                    break;

                case "LastFullImageExportStatus":
                    state.LastFullImageExportStatus = itemState.Value.FromJson<ImageStats>();
                    break;

                case "LastDiffImageExportStatus":
                    state.LastDiffImageExportStatus = itemState.Value.FromJson<ImageStats>();
                    break;

                // Dates are read with FromJson, matching the JSON text GetItemState writes for
                // these keys.
                case "LastMailCheck":
                    state.LastMailCheck = itemState.Value.FromJson<DateTime>();
                    break;

                case "LastMailSent":
                    state.LastMailSent = itemState.Value.FromJson<DateTime>();
                    break;

                case "LastOrder":
                    state.LastOrder = itemState.Value.FromJson<DateTime>();
                    break;

                case "VendorId":
                    state.VendorId = itemState.Value;
                    break;
            }
        }
    }
}

using System;


using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Common.Json.DaSpostare {

    /// <summary>
    /// Shared contract: formatting rules are keyed by entity type.
    /// </summary>
    public partial interface IJSonFormattazione { public Dictionary<Type, CFormatterInfo> FormattatoriJson {get; set; }}
}

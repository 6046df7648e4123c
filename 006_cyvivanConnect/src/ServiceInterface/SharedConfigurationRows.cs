using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>A row of the SQL template Config/ComboboxItems: one entry of the combo box list Type.</summary>
    public class ComboxItemDto : ComboxItem
    {
        public string Type { get; set; }
    }

    /// <summary>A row of the SQL template Config/DynamicFieldsMetadata.</summary>
    public class DynamicDataFieldMetadataDto : DynamicDataFieldMetadata
    {
    }
}

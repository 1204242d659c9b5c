/*
 * Holds a pair of values for each named entry, an int position and a double width, as a plain
 * settings object that the settings system stores as XML.
 */
using System.Windows;
using System.Xml.Serialization;
using System.Windows.Controls;

namespace mdaTool
{
    /// <summary>
    /// The attribute makes application settings serialize this type as XML, which needs the public
    /// parameterless constructor and the public get/set properties below; renaming a property
    /// changes its element name, so a value saved under the old name no longer loads into it.
    /// </summary>
    [System.Configuration.SettingsSerializeAs(System.Configuration.SettingsSerializeAs.Xml)]
    public class DatagridSettings
    {
        /// <summary>
        /// Sixteen int properties ending in Index come first, and each has a double partner ending
        /// in Width with the same prefix, e.g. NameIndex pairs with NameWidth.
        /// </summary>
        public int NameIndex { get; set; }
        public int DescriptionIndex { get; set; }
        public int GroupIndex { get; set; }
        public int TypeIndex { get; set; }
        public int BrandIndex { get; set; }
        public int ModelIndex { get; set; }
        public int DeviceIDIndex { get; set; }
        public int PowerIndex { get; set; }
        public int SourceIndex { get; set; }
        public int StatusIndex { get; set; }
        public int ErrorIndex { get; set; }
        public int IPAddressIndex { get; set; }
        public int LightUsedIndex { get; set; }
        public int Light2UsedIndex { get; set; }
        public int LastCalibrationIndex { get; set; }
        public int DeviceRuntimeIndex { get; set; }
        /// <summary>
        /// A property missing from the stored XML keeps its default of 0, for these doubles and the
        /// ints above, so a saved zero looks the same as an absent value.
        /// </summary>
        public double NameWidth { get; set; }
        public double DescriptionWidth { get; set; }
        public double GroupWidth { get; set; }
        public double TypeWidth { get; set; }
        public double BrandWidth { get; set; }
        public double ModelWidth { get; set; }
        public double DeviceIDWidth { get; set; }
        public double PowerWidth { get; set; }
        public double SourceWidth { get; set; }
        public double StatusWidth { get; set; }
        public double ErrorWidth { get; set; }
        public double IPAddressWidth { get; set; }
        public double LightUsedWidth { get; set; }
        public double Light2UsedWidth { get; set; }
        public double LastCalibrationWidth { get; set; }
        public double DeviceRuntimeWidth { get; set; }
    }
}

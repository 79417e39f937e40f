/*
 * Reads one MMS part from property values and builds the matching part class from the numeric
 * PartType. SMIL and text parts carry their "Data" value as a string, and binary parts carry it as
 * a byte array. PartId, ContentType and PartName are passed the same way to every part class.
 */
using System;
using IntercomLib.Objects;
using IntercomLib.Objects.Data;
using BelbeVo.Components.Data.Messaging;

namespace BelbeVo.Components.Icl.Data.Messaging
{
    public class MmsPartIclDataObject : IclDataObject<MmsPartData>
    {
        public const string DataNameString = "mms-part.data.valrevio";
        public override int Version => 1;
        public override int VersionMin => Version;
        public override string Name { get; } = DataNameString;

        /// <summary>
        /// There is no part data until SetPropertyValues has run with a known part type.
        /// </summary>
        public MmsPartIclDataObject()
        {
            this.DataObject = null;
        }

        public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
        {
            // A missing PartType reads as -1 and is rejected at once, before any other key is
            // read.
            int partType = propertyValues.GetPropertyValueAsInt("PartType", -1);
            if (partType == -1)
            {
                throw new PropertyValuesException($"Invalid MMS part type: {partType}");
            }

            // PartId is nullable, so a part without an id is still accepted.
            long? partId = propertyValues.GetPropertyValueAsLong("PartId");
            string contentType = propertyValues.GetPropertyValueAsString("ContentType");
            string partName = propertyValues.GetPropertyValueAsString("PartName");

            switch (partType)
            {
                case (int)MmsPartType.SMIL:
                    this.DataObject = new MmsSmilPartData(partId, contentType, partName, propertyValues.GetPropertyValueAsString("Data"));
                    break;
                case (int)MmsPartType.TEXT:
                    this.DataObject = new MmsTextPartData(partId, contentType, partName, propertyValues.GetPropertyValueAsString("Data"));
                    break;
                case (int)MmsPartType.BINARY:
                    this.DataObject = new MmsBinaryPartData(partId, contentType, partName, propertyValues.GetPropertyValueAsByteArray("Data"));
                    break;
                default:
                    // The data is cleared before throwing, so a part left over from an earlier
                    // read is not kept after an unknown type.
                    this.DataObject = null;
                    throw new PropertyValuesException($"Unknown MMS part type: {partType}");
            }
        }

        public override PropertyValueCollection GetPropertyValues()
        {
            throw new PropertyValuesException("GetPropertyValues not implemented.");
        }
    }
}

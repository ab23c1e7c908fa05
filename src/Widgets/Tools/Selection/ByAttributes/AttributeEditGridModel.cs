using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.FeatureService;

namespace Welnevel.Ted.Editor.Widgets.Tools.Selection.ByAttributes
{
    /// <summary>
    /// Class <see cref="AttributeEditGridModel"/> is a model of a single <see cref="Attribute"/> entry for <c>DevExpress.Xpf.Grid.GridControl</c>, with special cells for combo box filtering by attribute value
    /// </summary>
    public class AttributeEditGridModel : AttributeGridModel
    {
        private readonly Field _fieldInfo;

        public Field.FieldType FieldType
        {
            get { return _fieldInfo.Type; }
        }

        public bool Nullable
        {
            get { return _fieldInfo.Nullable; }
        }

        public bool Editable
        {
            get { return _fieldInfo.Editable; }
        }

        public int Length
        {
            get { return _fieldInfo.Length; }
        }

        /// <summary>
        /// Actual .NET Type of attribute's value
        /// </summary>
        public Type AttributeType { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeEditGridModel"/> class.
        /// </summary>
        /// <param name="fieldInfo">Additional info about field</param>
        /// <param name="value">attribute value</param>
        /// <param name="isSelected">If true than attribute will be used in filter</param>
        public AttributeEditGridModel(Field fieldInfo, object value, bool isSelected = false)
            : base(fieldInfo.FieldName, value, isSelected)
        {
            _fieldInfo = fieldInfo;
            // Computed once from the initial value; changing AttributeValue later does not update
            // AttributeType.
            AttributeType = GetAttributeType();

            if (_fieldInfo.Domain != null)
            {
                // Only coded-value domains turn the cell into a combo box; any other domain type
                // is ignored.
                var vd = _fieldInfo.Domain as CodedValueDomain;
                if (vd != null)
                {
                    HasValueDomain = true;
                    // Keys are the stored values and values the labels, matching ValueMember "Key"
                    // and DisplayMember "Value".
                    DomainValues = vd.CodedValues;
                }
            }
        }

        /// <summary>
        /// Gets value indicating whether attribute field has code-value mappings, which are used for filtering.
        /// </summary>
        public bool HasValueDomain { get; set; }

        /// <summary>
        /// Gets dictionary with valid field values mapped to their names.
        /// </summary>
        public IDictionary<object, string> DomainValues { get; set; }

        /// <summary>
        /// Name of the member property of one DomainValue element, which is to be displayed in GridControl
        /// </summary>
        public string DisplayMember
        {
            get { return "Value"; }
        }

        /// <summary>
        /// Name of the member property of one DomainValue element, which is used to set value of the attribute
        /// </summary>
        public string ValueMember
        {
            get { return "Key"; }
        }

        private Type GetAttributeType()
        {
            // A non-null value decides the type directly, so it wins over the field type.
            if (AttributeValue != null)
            {
                return AttributeValue.GetType();
            }

            // For null values the field type decides; Date maps to DateTime, OID to int like
            // Integer, and anything unlisted falls back to string.
            switch (FieldType)
            {
                case Field.FieldType.Date:
                    return typeof(DateTime);
                case Field.FieldType.Double:
                    return typeof(double);
                case Field.FieldType.Single:
                    return typeof(float);
                case Field.FieldType.Integer:
                case Field.FieldType.OID:
                    return typeof(int);
                case Field.FieldType.SmallInteger:
                    return typeof(short);
                default:
                    return typeof(string);
            }
        }
    }
}

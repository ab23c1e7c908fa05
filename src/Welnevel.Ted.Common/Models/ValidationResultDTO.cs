using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace Welnevel.Ted.Common.Models
{
    /// <summary>
    /// One validation error of a feature, read from and written back to ValidationResults.json.
    /// The user's marks IsResolved and IsWarning raise PropertyChanged.
    /// </summary>
    public class ValidationResultDTO : INotifyPropertyChanged
    {
        private bool _isResolved;
        private bool _isWarning;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The kind of error.
        /// </summary>
        public string Description { get; set; }

        public int FeatureTypeCode { get; set; }

        public Guid FeatureGuid { get; set; }

        public IList<ValidationResultDetailDTO> Details { get; set; } = new List<ValidationResultDetailDTO>();

        public bool IsLocal { get; set; }

        public bool IsResolved
        {
            get { return _isResolved; }
            set { SetMark(ref _isResolved, value, nameof(IsResolved)); }
        }

        public bool IsWarning
        {
            get { return _isWarning; }
            set { SetMark(ref _isWarning, value, nameof(IsWarning)); }
        }

        /// <summary>
        /// The local validation finding this result was made from; run-time only.
        /// </summary>
        [JsonIgnore]
        public object LocalError { get; set; }

        private void SetMark(ref bool field, bool value, string propertyName)
        {
            if (field == value)
            {
                return;
            }

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

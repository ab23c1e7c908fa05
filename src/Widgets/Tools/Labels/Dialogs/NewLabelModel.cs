/*
 * Backs the new-label dialog: it holds the label's text, justification, angle and size, and each
 * setter raises change notification only when the value actually changes. Texts supplies
 * de-duplicated, sorted suggestions, and Justifications lists the enum's choices. ValidateProperty
 * returns an error message for an invalid Text, Angle or Size, or an empty string when the value
 * is valid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Mvvm;
using Messages = Welnevel.Ted.Editor.Assets.Messages;

namespace Welnevel.Ted.Editor.Widgets.Tools.Labels.Dialogs
{
    /// <summary>
    /// Model for dialog window which is used for creation of new text/label.
    /// </summary>
    public class NewLabelModel : ValidatableObjectBase
    {
        #region Fields

        private double _size;

        private string _text;
        private TextJustification _justification;
        private int _angle;

        #endregion Fields

        #region Public properties

        /// <summary>
        /// Text.
        /// </summary>
        public string Text
        {
            get { return _text; }
            set
            {
                if (_text == value)
                {
                    return;
                }

                _text = value;
                RaisePropertyChanged(() => Text);
            }
        }

        /// <summary>
        /// Text justification.
        /// </summary>
        public TextJustification Justification
        {
            get { return _justification; }
            set
            {
                if (_justification == value)
                {
                    return;
                }

                _justification = value;
                RaisePropertyChanged(() => Justification);
            }
        }

        /// <summary>
        /// Text angle.
        /// </summary>
        public int Angle
        {
            get { return _angle; }
            set
            {
                if (_angle == value)
                {
                    return;
                }

                _angle = value;
                RaisePropertyChanged(() => Angle);
            }
        }

        /// <summary>
        /// Text size.
        /// </summary>
	    public double Size
        {
            get { return _size; }
            set
            {
                // Size compares with a tolerance: changing 1.0 to 1.005 is ignored without
                // notification, while 1.0 to 1.02 is stored and raises PropertyChanged.
                if (Math.Abs(_size - value) < 0.01)
                {
                    return;
                }

                _size = value;
                RaisePropertyChanged(() => Size);
            }
        }

        #endregion Public properties

        #region Public collections

        public IList<string> Texts { get; private set; }
        public IList<ReferenceItem<TextJustification>> Justifications { get; private set; }

        #endregion Public collections
        
        public NewLabelModel(IEnumerable<string> texts)
        {
            // Defaults go through the setters. Size goes from 0 to 1.0, a difference of 1 which
            // exceeds 0.01, so it is stored. The empty Text is reported as RequiredValue until the
            // user enters text.
            Text = string.Empty;
            Justification = TextJustification.LeftBottom;
            Angle = 0;
            Size = 1.0;

            // Drops null and empty entries, removes duplicates and sorts them, so {"b", "", "a",
            // "b"} becomes ["a", "b"]. A null texts argument makes Where throw.
            Texts = new List<string>(texts.Where(x => !string.IsNullOrEmpty(x)).Distinct().OrderBy(x=>x));
            Justifications = EnumHelper.GetItems<TextJustification>(true);
        }

        protected override string ValidateProperty(string propertyName)
        {
            if (propertyName == GetPropertyName(() => Text))
            {
                // Whitespace-only text counts as missing, as well as null or empty text.
                if (string.IsNullOrWhiteSpace(Text))
                {
                    return Messages.RequiredValue;
                }
            }
            else if (propertyName == GetPropertyName(() => Angle))
            {
                // Both ends are allowed, so 0 and 360 pass while -1 and 361 fail.
                if (Angle < 0 || Angle > 360)
                {
                    return Messages.M049;
                }
            }
            else if (propertyName == GetPropertyName(() => Size))
            {
                // The accepted range is 0.1 to 100 inclusive, and the message is formatted with
                // those two bounds; 0.05 fails, 0.1 passes.
                if (Size < 0.1 || Size > 100.0)
                {
                    return string.Format(Messages.M048, 0.1, 100);
                }
            }

            // Properties without a rule, and valid values, yield an empty string, meaning no
            // error.
            return string.Empty;
        }
    }
}

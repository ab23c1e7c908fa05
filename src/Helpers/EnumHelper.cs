/*
 * Turns enum values into code-and-title pairs for display. Each title is looked up in the
 * ReferenceTables resources under a key built from the enum type name and the value, or the
 * value's name is used when titles are not wanted.
 */
namespace Welnevel.Ted.Editor.Helpers
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using Welnevel.Ted.Editor.Assets;

    public class EnumHelper
    {
        #region Class methods

        public static IList<ReferenceItem<TEnum>> GetItems<TEnum>(bool tryGetTitle = true) where TEnum : struct, System.IConvertible
        {
            // One item is made per value returned by Enum.GetValues; with titles on, a single
            // value lacking a resource makes the whole call throw.
            return ((TEnum[])System.Enum.GetValues(typeof(TEnum)))
                .ToList()
                .Select(
                    code =>
                        tryGetTitle
                            ? new ReferenceItem<TEnum>(code, GetTitle(code))
                            : new ReferenceItem<TEnum>(code))
                .ToList();
        }

        public static ReferenceItem<TEnum> GetItem<TEnum>(TEnum code, bool tryGetTitle = true) where TEnum : struct, System.IConvertible
        {
            return tryGetTitle ? new ReferenceItem<TEnum>(code, GetTitle(code)) : new ReferenceItem<TEnum>(code);
        }


        public static string GetTitle<TEnum>(TEnum code) where TEnum : struct, System.IConvertible
        {
            return GetResource(code);
        }

        private static string GetResource<TEnum>(TEnum code) where TEnum : struct, System.IConvertible
        {
            // For an enum Color and value Red the key is 'Color_Red'.
            var resourceIdentifier = $"{typeof(TEnum).Name}_{code}";
            var resource = GetResource(resourceIdentifier);
            // A missing or empty resource throws instead of returning an empty title.
            if (string.IsNullOrEmpty(resource))
            {
                throw new System.ApplicationException(
                    $"Resource for enum with id '{resourceIdentifier}' does not exist!");
            }

            return resource;
        }

        private static string GetResource(string resourceIdentifier)
        {
            // ResourceManager picks the entry for the current UI culture.
            return ReferenceTables.ResourceManager.GetString(resourceIdentifier);
        }
        #endregion
    }

    public class ReferenceItem<TEnum> where TEnum : struct, System.IConvertible
    {
        public TEnum Code { get; private set; }
        public string Title { get; private set; }

        public ReferenceItem(TEnum code, string title)
        {
            Code = code;
            Title = title;
        }

        public ReferenceItem(TEnum code)
        {
            Code = code;
            // Without a resource the title is the value's name, formatted with the invariant
            // culture.
            Title = code.ToString(CultureInfo.InvariantCulture);
        }
    }
}

/*
 * A map scale denominator with a "1:n" title. Equality and hashing depend only on Scale, so list
 * operations such as Contains, Remove and Insert match by value. The default scales are built once
 * into a static list that is shared by every caller.
 */
using System;
using System.Collections.Generic;

namespace Welnevel.Ted.Editor.Widgets.MapWindow
{
    public class ScaleDescriptor : IEquatable<ScaleDescriptor>
    {
        /// <summary>
        /// Filled on the first GetDefaultScales call and returned as the same instance afterward.
        /// </summary>
        private static IList<ScaleDescriptor> _defaultScales;

        public int Scale { get; private set; }

        public string Title
        {
            // For example, 25000 shows as "1:25,000", with the current culture's group separator.
            get { return string.Format("1:{0:n0}", Scale); }
        }

        public ScaleDescriptor(int scale)
        {
            Scale = scale;
        }

        public static IEnumerable<ScaleDescriptor> GetDefaultScales()
        {
            if (_defaultScales != null)
            {
                return _defaultScales;
            }

            _defaultScales = new List<ScaleDescriptor>
            {
                new ScaleDescriptor(25),
                new ScaleDescriptor(50),
                new ScaleDescriptor(100),
                new ScaleDescriptor(200),
                new ScaleDescriptor(500),
                new ScaleDescriptor(1000),
                new ScaleDescriptor(1500),
                new ScaleDescriptor(2000),
                new ScaleDescriptor(5000),
                new ScaleDescriptor(10000),
                new ScaleDescriptor(15000),
                new ScaleDescriptor(20000),
                new ScaleDescriptor(25000),
                new ScaleDescriptor(50000),
                new ScaleDescriptor(100000),
            };

            return _defaultScales;
        }

        public bool Equals(ScaleDescriptor other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Scale == other.Scale;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // An object of a derived type never equals one of another exact type.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ScaleDescriptor)obj);
        }

        public override int GetHashCode()
        {
            // Uses Scale as the hash, consistent with Equals.
            return Scale;
        }

        public override string ToString()
        {
            // Produces, for example, "{ScaleDescriptor} Scale=2,000"; the doubled braces print
            // literal braces.
            return string.Format("{{{0}}} Scale={1:n0}", GetType().Name, Scale);
        }
    }
}

/*
 * Orders Props objects by the value each holds under one key, for use in sorting. Two values of
 * the same type among string, int, bool, long, double, float and char compare directly. Any other
 * pair, including mixed types, is compared through the getString forms, ordinally. Two comparators
 * are equal when their keys are.
 */
using System;
using System.Collections;

namespace com.belrovex.props
{
    public class PropsComparator : IComparer
    {

        protected internal string key;

        public PropsComparator(string key)
        {
            this.key = key;
        }

        public virtual int Compare(Object o1, Object o2)
        {
            int compareVal;
            // Anything other than two Props throws ArgumentException naming both types, with a
            // null argument shown as empty.
            if (o1 is Props && o2 is Props)
            {
                Props p1 = (Props)o1;
                Props p2 = (Props)o2;
                o1 = p1.getProperty(key);
                o2 = p2.getProperty(key);
                if (o1 is string && o2 is string)
                {
                    // Ordinal comparison goes by character code, so "B" sorts before "a" and "10"
                    // before "9".
                    compareVal = string.CompareOrdinal((string)o1, o2.ToString());
                }
                else if (o1 is int && o2 is int)
                {
                    compareVal = ((int)o1).CompareTo(o2);
                }
                else if (o1 is bool && o2 is bool)
                {
                    // False sorts before true, so false against true gives -1.
                    bool b1 = (true.Equals(o1)) ? true : false;
                    bool b2 = (true.Equals(o2)) ? true : false;
                    if (b1 == b2)
                        compareVal = 0;
                    else if (b1 == true)
                        compareVal = 1;
                    else
                        compareVal = -1;
                }
                else if (o1 is long && o2 is long)
                {
                    compareVal = ((long)o1).CompareTo(o2);
                }
                else if (o1 is double && o2 is double)
                {
                    compareVal = ((double)o1).CompareTo(o2);
                }
                else if (o1 is float && o2 is float)
                {
                    compareVal = ((float)o1).CompareTo(o2);
                }
                else if (o1 is char && o2 is char)
                {
                    compareVal = ((char)o1).CompareTo(o2);
                }
                else
                {
                    // All other types, just compare the string values
                    string s1 = p1.getString(key);
                    string s2 = p2.getString(key);
                    // A mix such as an int against a long lands here rather than in either numeric
                    // branch.
                    compareVal = string.CompareOrdinal(s1, s2);

                }
            }
            else
                throw new ArgumentException("Cannot compare non-Props arguments: " +
                    o1?.GetType().FullName + ", " + o2?.GetType().FullName);

            return compareVal;
        }

        /// <summary>
        /// Equality and the hash both follow the key only, which keeps the two consistent.
        /// </summary>
        public override bool Equals(Object o)
        {
            bool ret = false;
            if (o is PropsComparator)
            {
                ret = this.key.Equals(((PropsComparator)o).key);
            }
            return ret;
        }

        public override int GetHashCode()
        {
            return key == null ? 0 : key.GetHashCode();
        }
    }
}

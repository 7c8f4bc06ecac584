/*
 * Ordered list of orderby_item sort entries, each a column name with an order_direction, that can
 * be written to and read back from two text forms. ToString and Parse use 'column=ORDER' pairs
 * joined by '&'. to_string and from_string use 'column|ORDER' pairs joined by ','. Neither form
 * escapes its separators, so column names must not contain them if they are to read back
 * unchanged. Lookup is by column name and removal is by instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace torrirex.utils
{
    [Serializable]
    public class orderby_collection : CollectionBase
    {
        #region Fields
        /// <summary>
        /// These separators serve only the to_string/from_string form; ToString and Parse use
        /// '&amp;' and '=' literally.
        /// </summary>
        private const char param_pair_separator = ',';
        private const char param_values_separator = '|';
        #endregion
        #region CollectionBase Members

        public void Add(orderby_item item)
        {
            InnerList.Add(item);
        }

        public orderby_item this[int index]
        {
            get { return (orderby_item)InnerList[index]; }
            set { InnerList[index] = value; }
        }

        /// <summary>
        /// Compares references, so only the same instance is removed, and only its first
        /// occurrence; an equal but separate item is left in place.
        /// </summary>
        public void Remove(orderby_item item)
        {
            for (int i = 0; i < InnerList.Count; ++i)
            {
                if (InnerList[i] == (object)item)
                {
                    RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the first item whose column matches column_name, or null when none does.
        /// </summary>
        public orderby_item Find(string column_name)
        {
            foreach (orderby_item item in InnerList)
            {
                if (item.column == column_name)
                    return item;
            }

            return null;
        }

        #endregion

        /// <summary>
        /// get string representation for orderby collection
        /// for example: column1=ASC&amp;column2=DESC
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (orderby_item item in this)
            {
                // Each item adds a leading '&', so items a/ASC and b/DESC build '&a=ASC&b=DESC';
                // the first character is removed below, giving 'a=ASC&b=DESC'.
                sb.Append("&" + String.Format("{0}={1}", item.column, item.order));
            }

            // Guard for an empty collection, whose result is the empty string.
            if (sb.Length > 0)
                sb = sb.Remove(0, 1);

            return sb.ToString();
        }

        /// <summary>
        /// Parse orderby_collection from string representation recieved from ToString() method
        /// </summary>
        /// <param name="value">string representation for orderby_collection</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">column.order</exception>
        public static orderby_collection Parse(string value)
        {
            var col = new orderby_collection();

            // Null or empty input gives an empty collection rather than an error.
            if (values_helper.is_null_or_empty_string(value))
                return col;

            string[] pairs = value.Split(new [] {'&'});

            // processing columns
            foreach (string p in pairs)
            {
                // Empty pieces, such as those from 'a=ASC&&b=DESC' or a trailing '&', are skipped.
                if (values_helper.is_null_or_empty_string(p))
                    continue;

                string[] values = p.Split(new [] { '=' });
                // The text after '=' goes to values_helper.parse_enum, with ASC passed as its
                // fallback argument.
                col.Add(new orderby_item(values[0],
                                         (order_direction)
                                         values_helper.parse_enum(typeof (order_direction), values[1],
                                                                  order_direction.ASC)));
            }

            return col;

        }

        /// <summary>
        /// get instance of orderby_collection class from string representation of it
        /// for example: column1|ASC,column2|DESC
        /// </summary>
        /// <param name="sorting_params"></param>
        /// <returns></returns>
        public static orderby_collection from_string(string sorting_params)
        {
            // parsing sorting params
            var left = new Dictionary<string, string>();
            foreach (string pair in sorting_params.Split(param_pair_separator)) // columns splitter

            {
                string[] values = pair.Split(param_values_separator); // pair column|order splitter
                // Pieces that do not split into exactly two parts are dropped, so 'a|ASC,b' yields
                // only column a.
                if (values.Length == 2)
                {
                    // A column that appears twice makes Dictionary.Add throw ArgumentException.
                    left.Add(values[0], values[1]);
                }
            }
            var order_by = new orderby_collection();
            foreach (KeyValuePair<string, string> entry in left)
            {
                // Enum.Parse here is case-sensitive and throws ArgumentException for a name that
                // is not an order_direction member.
                order_by.Add(new orderby_item(entry.Key,
                                              (order_direction)
                                              Enum.Parse(typeof(order_direction), entry.Value)));
            }
            return order_by;
        }


        /// <summary>
        /// get string representation for this class instance
        /// for example: column1|ASC,column2|DESC
        /// </summary>
        /// <returns></returns>
        public string to_string()
        {
            var pairs = new List<string>();
            foreach (orderby_item item in this)
            {
                pairs.Add(
                    String.Format("{0}{1}{2}", item.column, param_values_separator, item.order));
            }
            // An empty collection gives the empty string.
            return String.Join(param_pair_separator.ToString(), pairs.ToArray());
        }

    }
}

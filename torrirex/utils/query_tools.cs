/*
 * Builds SQL command parameters and rewrites SQL text templates by replacing marker comments with
 * ORDER BY, RowNum paging, TOP and custom clauses. prepare_query is the main path: depending on
 * the version it applies sorting and optional paging, then the TOP limit, passing the query along
 * through preparation_result objects whose apply method copies the text forward. Each rewrite
 * replaces every occurrence of its marker and leaves the text unchanged when the marker is absent.
 * manual_paging_ and manual_sorting_ do the same paging and sorting in memory on an already loaded
 * DataView.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Reflection;


using torrirex.utils.interfaces;


namespace torrirex.utils
{
    public class query_tools
    {
        /// <summary>
        /// Carries the rewritten query text plus flags telling which rewrites found their marker;
        /// it converts implicitly to string, yielding the query.
        /// </summary>
        public class preparation_result
        {
            public string query;
            public bool top_restricted;
            public bool paging_applied;
            public bool sorting_applied;

            public preparation_result(string query)
            {
                this.query = query;
            }


            public preparation_result() { }

            public static implicit operator string(preparation_result res)
            {
                return res.query;
            }
            /// <summary>
            /// Copies only the query text and top_restricted from the other result; paging_applied
            /// and sorting_applied keep this object's values, so those flags on the result passed
            /// in are not carried over.
            /// </summary>
            public preparation_result apply(preparation_result new_)
            {
                this.query = new_.query;
                this.top_restricted = new_.top_restricted;
                return this;
            }

            /// <summary>
            /// The apply_ flag methods OR the flag in, so once a flag is true it stays true
            /// whatever later calls pass.
            /// </summary>
            public preparation_result apply_top_restricted(bool top_restricted_)
            {
                this.top_restricted |= top_restricted_;
                return this;
            }
            public preparation_result apply_paging(bool paging_applied_)
            {
                this.paging_applied |= paging_applied_;
                return this;
            }
            public preparation_result apply_sorting(bool sorting_applied_)
            {
                this.sorting_applied |= sorting_applied_;
                return this;
            }
        }


        public static IDbDataParameter make_sql_param(String name, SqlDbType type, Object value, ParameterDirection direction)
        {
            return make_sql_param(name, type, value, -1, -1, direction);
        }
        public static IDbDataParameter make_sql_param(string name, SqlDbType type, object value)
        {
            return make_sql_param(name, type, value, -1, -1);
        }
        public static IDbDataParameter make_sql_param(string name, SqlDbType type, object value, int size)
        {
            return make_sql_param(name, type, value, size, -1);
        }
        /// <summary>
        /// The shorter overloads pass -1 for size and scale, meaning the type defaults chosen
        /// below, and Input as the direction.
        /// </summary>
        public static IDbDataParameter make_sql_param(string name, SqlDbType type, object value, int size, int scale)
        {
            return make_sql_param(name, type, value, size, scale, ParameterDirection.Input);
        }
        public static IDbDataParameter make_sql_param(string name, SqlDbType type, object value, int size, int scale, ParameterDirection direction)
        {
            System.Data.SqlClient.SqlParameter p = new System.Data.SqlClient.SqlParameter(name, type);
            p.Direction = direction;
            if (value != null)
            {
                // A value exposing a public sql_value property is unwrapped by reflection and that
                // property's value is sent instead; any other value is sent as is.
                PropertyInfo pi = value.GetType().GetProperty("sql_value");
                p.Value = (null == pi) ? value : pi.GetValue(value, null);
            }
            else
            {
                // A null value becomes a SQL null, and IsNullable is set in every case.
                p.Value = SqlString.Null;
            }

            p.IsNullable = true;
            if (p.SqlDbType == SqlDbType.Decimal)
            {
                // Decimal defaults to precision 19 and scale 4: size 10 with scale 2 gives
                // decimal(10,2), while -1 for both gives decimal(19,4).
                p.Precision = (byte)((size == -1) ? 19 : size);
                p.Scale = (byte)((scale == -1) ? 4 : scale);
            }
            if (p.SqlDbType == SqlDbType.VarChar)
            {
                // String sizes default to the largest non-max lengths, 8000 for varchar and 4000
                // for nvarchar.
                p.Size = ((size == -1) ? 8000 : size);
            }
            if (p.SqlDbType == SqlDbType.NVarChar)
            {
                p.Size = ((size == -1) ? 4000 : size);
            }
            if (p.SqlDbType == SqlDbType.Binary)
            {
                // Binary size is the length of the raw value, which must be a byte array here and
                // not a sql_value wrapper, or the cast throws; null gives size 0.
                p.Size = ((value != null) ? ((byte[])value).Length : 0);
            }
            return p;
        }

        /// <summary>
        /// Marker comments embedded in SQL templates; FULL variants become a whole clause with its
        /// keyword, PARTIAL variants extend a clause the template already has.
        /// </summary>
        const string kFullSortTag = "--ORDER_BY_FULL--";
        const string kPartialSortTag = "--ORDER_BY_PARTIAL--";

        const string kFullWhereTag = "--WHERE_FULL--";
        const string kPartialWhereTag = "--WHERE_PARTIAL--";

        public const int k_rowtype_totals = 999;

        /// <summary>
        /// Sorting runs first, and because the second apply's argument is evaluated after the first
        /// apply returns, paging works on the already sorted text in res.query.
        /// </summary>
        public static preparation_result statement_with_sorting_paging(string statement, orderby_collection sorting_info, paging_params paging_info)
        {
            preparation_result res = new preparation_result(statement);
            res.apply(
                statement_with_sorting(res.query, sorting_info)
            ).apply(
                statement_with_paging(res.query, paging_info)
            ); 
            return res;
        }

        public static preparation_result statement_with_paging(string statement, paging_params paging_info)
        {
            preparation_result result = new preparation_result(statement);
            bool applied = false;
            // When both WHERE markers are present only the FULL one is replaced; the PARTIAL one
            // stays in the text.
            if (0 <= result.query.IndexOf(kFullWhereTag))
            {
                // With paging off the marker is replaced by an empty string, yet applied is still
                // true, since it reports that the marker was found.
                result.query = result.query.Replace(kFullWhereTag, create_paging_statement(" WHERE ", paging_info));
                applied = true;
            }
            else if (0 <= result.query.IndexOf(kPartialWhereTag))
            {
                result.query = result.query.Replace(kPartialWhereTag, create_paging_statement("and ", paging_info));
                applied = true;
            }
            return result.apply_paging(applied);
        }

        public static preparation_result statement_with_sorting(string statement, orderby_collection sorting_info)
        {
            preparation_result result = new preparation_result(statement);


            bool applied = false;

            if (0 <= result.query.IndexOf(kFullSortTag))
            {
                // An absent or empty sort list replaces the marker with nothing, leaving only
                // whatever ordering the template has itself.
                result.query = result.query.Replace(kFullSortTag, create_sorting_statement("ORDER BY ", sorting_info));
                applied = true;
            }
            else if (0 <= result.query.IndexOf(kPartialSortTag))
            {
                result.query = result.query.Replace(kPartialSortTag, create_sorting_statement(", ", sorting_info));
                applied = true;
            }


            return result.apply_sorting(applied);
        }
        /// <summary>
        /// Tells whether either sort marker is present; prepare_query uses it to decide whether
        /// version 1 templates get sorting.
        /// </summary>
        public static bool does_statement_support_sorting(string statement)
        {
            return 0 <= statement.IndexOf(kFullSortTag) ||
                    0 <= statement.IndexOf(kPartialSortTag);
        }
        public static preparation_result statement_with_top(string statement, int top)
        {
            string modified_query = statement;
            bool top_restricted = false;
            if (0 <= modified_query.IndexOf("--TOP_FULL--"))
            {
                // A top of 50 turns the marker into TOP 50; with no marker the text comes back
                // unchanged and top_restricted is false.
                modified_query = modified_query.Replace("--TOP_FULL--", string.Format("TOP {0}", top));
                top_restricted = true;
            }

            return new preparation_result(modified_query).apply_top_restricted(top_restricted);
        }
        
        /// <summary>
        /// Uses the same TOP marker but returns plain text with no flags; top_pct 10 yields TOP 10
        /// PERCENT.
        /// </summary>
        public static string statement_with_top_percent(string statement, int top_pct)
        {
            string modified_query = statement;
            if (0 <= modified_query.IndexOf("--TOP_FULL--"))
            {
                modified_query = modified_query.Replace("--TOP_FULL--", string.Format("TOP {0} PERCENT", top_pct));
            }

            return modified_query;
        }

        public static string create_sorting_statement(string prefix, orderby_collection sorting_info)
        {
            if (sorting_info == null || sorting_info.Count == 0)
            {
                return "";
            }

            string orderbytxt = "";
            foreach (orderby_item item in sorting_info)
            {
                // Closing brackets are doubled so each name stays inside its bracketed identifier,
                // e.g. a]b becomes [a]]b]; a null column gives [].
                string column = (item.column ?? "").Replace("]", "]]");
                // Each item adds a leading comma, and the first one is dropped when the prefix is
                // attached, so columns a and b give the prefix followed by [a] x,[b] y, with x and
                // y the items' order values as text.
                orderbytxt += String.Format(",{0} {1}", "[" + column + "]", item.order.ToString());
            }

            return (orderbytxt == "") ? "" : (prefix + orderbytxt.Substring(1));
        }
        public static string create_paging_statement(string prefix, paging_params paging_info)
        {
            if (paging_info != null && paging_info.page_size > 0) /* Value of page_size > 0 is a flag for paging enable */
            {
                // page_num counts from zero: page_num 2 with page_size 10 gives rows 21 to 30
                // inclusive, so the query must expose a RowNum column numbered from 1.
                int from_row_num = paging_info.page_num * paging_info.page_size + 1;
                int to_row_num = from_row_num + paging_info.page_size - 1;
                return prefix + " (RowNum  BETWEEN " + from_row_num.ToString() + " and " + to_row_num.ToString() + ")";
            }
            return "";

        }
        /// <summary>
        /// Replaces every occurrence of the tag with the replacement; the text comes back unchanged
        /// when the tag is absent.
        /// </summary>
        public static string statement_with_custom_tag(string statement, string tag, string replacement)
        {
            string modified_query = statement;
            if (0 <= modified_query.IndexOf(tag))
            {
                modified_query = modified_query.Replace(tag, replacement);
            }

            return modified_query;
        }

        public static preparation_result prepare_query(int version, string query, view_parameters_interface view_params)
        {
            preparation_result result = new preparation_result(query);
            // Version 2 and later always run the sorting rewrite and add paging only when the view
            // enables it; earlier versions never page and sort only when a sort marker is present.
            if (version >= 2)
            {
                if (view_params.paging_enabled)
                {
                    result.apply(
                            statement_with_sorting_paging(result.query, view_params.sort_orders, view_params.paging_params)
                        );
                }
                else
                {
                    result.apply(
                            statement_with_sorting(result.query, view_params.sort_orders)
                        );
                }
            }
            else
            {
                if (does_statement_support_sorting(result.query))
                {
                    result.apply(
                            statement_with_sorting(result.query, view_params.sort_orders)    
                        );
                }
            }

            // The TOP limit comes last, taken from view_params.max_lines; ensure_empty then
            // changes result in place before the second apply copies it onto itself.
            result.apply(
                statement_with_top(result.query, view_params.max_lines)
            ).apply(ensure_empty(result));

            return result;

        }
        
        /// <summary>
        /// An empty query becomes a single space and any other text is kept; the object passed in
        /// is modified and returned.
        /// </summary>
        private static preparation_result ensure_empty(preparation_result result)
        {
            result.query = (result.query.Length == 0)? " " : result.query;
            return result;
        }

        public static DataView manual_paging_(DataView input, view_parameters_interface view_params)
        {
            paging_params pp = view_params.paging_params;

            // Clone copies only the schema, so the result is a new table holding just the page:
            // page_num 1 with page_size 20 copies view rows 20 to 39, or fewer on the last page.
            DataTable t = input.Table.Clone();
            // Copies rows for page_num counting from zero; rows are taken by view position.
            for (int i = pp.page_num * pp.page_size; i < (pp.page_num + 1) * pp.page_size && i < input.Count; i++)
            {
                t.ImportRow(input[i].Row);
            }

            return t.DefaultView;
        }

        public static DataView manual_sorting_(DataView input, view_parameters_interface view_params)
        {
            // An existing _presort column always sorts first, ascending, before the requested
            // order, or alone when none is requested.
            string predicate = (input.Table.Columns.IndexOf("_presort") != -1) ? "_presort ASC, " : "";
            string sort = create_sorting_statement(predicate, view_params.sort_orders);
            // The input view itself is re-sorted and returned. With _presort and columns a, b the
            // sort is _presort ASC, [a] x,[b] y; with no requested order it is _presort ASC, or an
            // empty string without _presort.
            input.Sort = sort.Length == 0 ? predicate.TrimEnd(',', ' ') : sort;
            return input;
        }

        

        


    }


}

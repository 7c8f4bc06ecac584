/*
 * Classifies a browser from its User-Agent string with substring and regex checks, for
 * browser-specific CSS and behaviour. An instance holds one agent string, taken from the current
 * HTTP request or passed in. Each static helper builds a new instance from the current request and
 * calls the matching instance method. When there is no HTTP context or no agent, a placeholder
 * string is stored that matches none of the checks. Every test is then false, prefix is empty and
 * get_ie_major_version_ returns -1.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;

using torrirex.utils;

namespace torrirex.utils.web
{
    public class browser
    {
        private readonly static Regex ff_version_regex = new Regex(@"Firefox/([\d^.]+)");
        private readonly static Regex ie_version_regex = new Regex(@"MSIE\s+([\d^.]+)");
        private readonly static Regex trident_version_regex = new Regex(@"Trident/([\d^.]+)");
        private readonly static Regex safari_build_regex = new Regex(@"Safari/(\d+)");

        private readonly string user_agent;

        /// <summary>
        /// moz (Mozilla) / ie (Internet Explorer) / saf (Safari)
        /// use for CSS hack
        /// </summary>
        public static string prefix
        {
            get
            {
                // Checked in this order, so an agent containing both 'Gecko/' and 'Safari' gives
                // 'moz'.
                if (is_mozilla())
                {
                    return "moz";
                }
                
                if (is_ie())
                {
                    return "ie";
                }

                if (is_safari())
                {
                    return "saf";
                }

                return "";
            }
        }

        public static bool is_macintosh()           {return new browser().is_macintosh_();           }
        public static bool is_ff_1_5()              {return new browser().is_ff_1_5_();              }
        public static bool is_ff_3()                {return new browser().is_ff_3_();                }
        public static bool is_mozilla()             {return new browser().is_mozilla_();             }
        
        public static bool is_ie_6_or_higher()      {return new browser().is_ie_6_or_higher_();      }
        public static bool is_ie_7_or_higher()      {return new browser().is_ie_7_or_higher_();      }
        public static bool is_ie_8_or_higher()      {return new browser().is_ie_8_or_higher_();      }
        public static bool is_ie()                  {return new browser().is_ie_();                  }
        
        public static bool is_safari_1_3_or_highter() {return new browser().is_safari_1_3_or_highter_(); }
        public static bool is_safari_more_2_0()     {return new browser().is_safari_more_2_0_();     }
        public static bool is_safari_3_0_or_higher() {return new browser().is_safari_3_0_or_higher_(); }
        public static bool is_safari()              {return new browser().is_safari_();              }

        public static int get_ie_major_version()    {return new browser().get_ie_major_version_();   }
        
        public browser()
        {            
            if (HttpContext.Current == null)
            {
                user_agent = "no_http_context";
                return;
            }

            if (HttpContext.Current.Request.UserAgent == null)
            {
                user_agent = "unknown";
                return;
            }

            user_agent = HttpContext.Current.Request.UserAgent;
        }


        public browser(string user_agent)
        {
            // A null argument is replaced by a placeholder so that later string calls do not fail
            // on null.
            this.user_agent = user_agent ?? "fake";
        }

        public bool is_macintosh_()
        {
            // Case-insensitive via ToLower, unlike the other substring checks here.
            return user_agent.ToLower().IndexOf("macintosh") != -1;
        }

        private bool is_ff_version_greater_than(string ver)
        {
            var m = ff_version_regex.Match(user_agent);
            if (!m.Success)
            {
                return false;
            }

            var s = m.Groups[1].Value;
            
            // Equal versions pass, so 'Firefox/3.0' checked against '3.0' gives true.
            return version_info.parse(s).CompareTo(version_info.parse(ver)) >= 0;
        }

        public bool is_ff_3_()
        {
            return is_ff_version_greater_than("3.0");
        }

        public bool is_ff_1_5_()
        {
            return is_ff_version_greater_than("1.5");
        }

        /// <summary>
        /// Mozilla-engine based browser
        /// </summary>
        /// <returns></returns>
        public bool is_mozilla_()
        {
            // Any agent containing 'Gecko/' counts, not only Firefox.
            return user_agent.IndexOf("Gecko/") != -1;
        }


        public int get_ie_major_version_()
        {
            // The Trident token is checked first, and only majors 4 and 5 are mapped. For example,
            // 'MSIE 7.0; Trident/4.0' gives 8, and any other Trident major falls through to the
            // MSIE version below.
            var m = trident_version_regex.Match(user_agent);
            if (m.Success)
            {
                var v = version_info.parse(m.Groups[1].Value);

                nullable_int major = v.major;
                if (major == 4)
                    return 8; // Internet Explorer 8 На самом деле версия Internet Explorer определяется 
                              // по значению в Trident/N.0, прибавьте 4 к числу после " Trident / ".
                else if (major == 5)
                    return 9;
            }

            // Without a mapped Trident match, the major part of the MSIE version is returned, so
            // 'MSIE 6.0' gives 6.
            var m2 = ie_version_regex.Match(user_agent);
            if (m2.Success)
            {
                var v = version_info.parse(m2.Groups[1].Value);

                nullable_int major = v.major;
                if (!major.IsNull)
                {
                    return major.value;
                }
            }

            // browser is not Internet Explorer
            return -1;
        }

        public bool is_ie_6_or_higher_()
        {
            return get_ie_major_version_() >= 6;
        }

        public bool is_ie_7_or_higher_()
        {
            return get_ie_major_version_() >= 7;
        }

        public bool is_ie_8_or_higher_()
        {
            return get_ie_major_version_() >= 8;
        }

        public bool is_ie_6_()
        {
            return get_ie_major_version_() == 6;
        }

        public bool is_ie_()
        {
            // Only the MSIE token counts here, so an agent with a Trident token but no MSIE gives
            // false even when get_ie_major_version_ returns a version.
            return user_agent.IndexOf("MSIE") != -1;
        }

        public bool is_safari_1_3_or_highter_()
        {
            var m = safari_build_regex.Match(user_agent);
            if (!m.Success)
                return false;
             
            // The build number after 'Safari/' is compared with a fixed threshold, so 'Safari/312'
            // passes and 'Safari/125' does not.
            if (int.Parse(m.Groups[1].Value) < 312)
                return false;

            return true;
        }

        public bool is_safari_more_2_0_()
        {
            // Any agent containing 'Opera' passes before the Safari build is looked at.
            if (user_agent.IndexOf("Opera") != -1)
                return true;
                        
            var m = safari_build_regex.Match(user_agent);
            if (!m.Success)
                return false;
            
            if (int.Parse(m.Groups[1].Value) < 412)
                return false;

            return true;
        }

        public bool is_safari_3_0_or_higher_()
        {
            var m = safari_build_regex.Match(user_agent);
            if (!m.Success)
                return false;
            
            // For example, 'Safari/525' passes and 'Safari/419' fails.
            if (int.Parse(m.Groups[1].Value) < 522)
                return false;

            return true;
        }

        public bool is_safari_()
        {
            // Opera agents count as Safari here as well.
            return user_agent.IndexOf("Safari") != -1 || user_agent.IndexOf("Opera") != -1;
        }
    }
}

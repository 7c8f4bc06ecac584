/*
 * Declares delegates, enums and interfaces for the web utility layer, with no implementations. The
 * interfaces cover request context, session, cookies, forms authentication, caching, mail sending,
 * environment settings, reflection-based property access and paging view state. Callers depend on
 * these contracts and receive concrete implementations elsewhere. Several enums carry
 * data-contract or serializable attributes so their values can be written by serializers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using System.Text;
using System.Globalization;
using torrirex.utils.dp;

namespace torrirex.utils 
{
  /// <summary>
  /// Parameterless delegate that returns an IPrincipal.
  /// </summary>
  public delegate IPrincipal HandleLogin();

  /// <summary>
  /// DataContract together with EnumMember on each member lets DataContractSerializer read and
  /// write these values by name; a member without EnumMember could not be serialized.
  /// </summary>
  [DataContract]
  public enum MailFormat
  {
    [EnumMember]
    Html,
    [EnumMember]
    Text
  }

  /// <summary>
  /// Members get implicit values High = 0, Low = 1, Normal = 2, so their numeric order follows
  /// declaration order and not a ranking of priority.
  /// </summary>
  [DataContract]
  public enum MailPriority
  {
    [EnumMember]
    High,
    [EnumMember]
    Low,
    [EnumMember]
    Normal
  }

  /// <summary>
  /// Implicit values are None = 0, Trailing = 1, Begining = 2, Both = 3.
  /// </summary>
  public enum TrimMode
  {
    None,
    Trailing,
    Begining,
    Both
  }

  public delegate string app_encoder(string value);


  /// <summary>
  /// Every add and insert overload returns the cache itself, so calls can be chained. The overloads
  /// with need_encode_key let the caller decide whether a key goes through encode_key.
  /// remove_callback receives a key and a value as a string and an object.
  /// </summary>
  public interface application_cache_interface : cache_interface
  {
    application_cache_interface add(string key, object value, int minutes);

    application_cache_interface add(string key, object value, string depended_file);

    application_cache_interface add(string key, object value, string depended_file,
                                  Action<string, object> remove_callback);
    
    application_cache_interface add(string key, object value, string depended_file, bool need_encode_key,
                                  Action<string, object> remove_callback);

    application_cache_interface add(string key, object value, string depended_file, int minutes);

    application_cache_interface add(string key, object value, string depended_file, int minutes,
                                  Action<string, object> remove_callback);

    application_cache_interface add(string key, object value, string depended_file, int minutes, bool need_encode_key,
                                  Action<string, object> remove_callback);

    application_cache_interface insert(string key, object value);

    application_cache_interface insert(string key, object value, int minutes);

    application_cache_interface insert(string key, object value, string depended_file);
    application_cache_interface insert(string key, object value, string depended_file, int minutes);

    string encode_key(string key);
  }

  public interface application_map_path_interface
  {
    string map_path(application_rooted_path path);
  }

  public interface application_map_uri_interface
  {
    string map_uri(application_rooted_path path);
  }

  public interface base_name_provider_interface
  {
    void assert_multidb_usage();

    application_rooted_path get_main_config();

    bool is_multi_db_support_enabled();
    
    bool is_sandbox_support_enabled();

    string get_primary_host_name();

    string get_key_name(string base_key_name);

    string get_key_name(string base_key_name, string separator);

    string get_key_name_with_app_name(string base_key_name);
    
    string get_key_name_with_app_name(string base_key_name, string separator);
  }

  /// <summary>
  /// The indexer is read-only, so entries are written only through add, which returns the cache for
  /// chaining.
  /// </summary>
  public interface cache_interface
  {
    object this[string key]
    {
      get;
    }

    cache_interface add(string key, object value);

    void clear();

    void remove(string key);

    string[] get_all_keys();
  }

  /// <summary>
  /// Abstracts the current request and response: client details, URL and path, query string,
  /// incoming and outgoing cookies, principal, culture and a per-request items dictionary.
  /// </summary>
  public interface context_interface
  {
    bool client_connected {get;}

    string user_agent { get; }

    string user_host_address { get; }

    string app_name { get; set; }

    Uri url { get; }

    string path { get; }

    IPrincipal current_principal { get; set; }
    
    bool signed_in_from_auth_ticket { get; set; }
    
    bool getting_started_window_scheduled { get; set; }

    IDictionary items { get; }

    CultureInfo context_culture { get; }

    void redirect(string new_location);

    System.Collections.Specialized.NameValueCollection query_string { get; }

    string application_path { get; }

    System.Web.IHttpHandler handler { get; }

    System.Web.HttpCookieCollection in_cookies { get; }

    System.Web.HttpCookieCollection out_cookies { get; }

    Encoding content_encoding { get; }

    string path_with_query { get; }

    void transfer(string pathAndQuery, bool preserveForm);

    void response_end();
  }

  /// <summary>
  /// Parameterless factory delegate that returns an untyped object.
  /// </summary>
  public delegate object creator();


  public enum datetime_string_formats 
  {
    hours2hm,
    hours2hmhn,
    mins2hm,
    secs2hm,
    timespan2hm,
    date,
    time,
    custom
  }

  /// <summary>
  /// Has the same signature as app_encoder and text_format_handler, but they are distinct delegate
  /// types, so one cannot be assigned to another without wrapping.
  /// </summary>
  public delegate string db_encoder(string value);

  public interface email_body_provider_interface 
  {
    nullable_string mail_body { get; }
    nullable_string html_body { get; }
    nullable_string text_body { get; }
  }

  /// <summary>
  /// Supplies database, report server and environment-variable values. The bool overload of
  /// get_environment_variable takes a default_value for the caller to fall back on.
  /// </summary>
  public interface environment_interface
  {
    string db_server();
    
    string db_login();

    string db_password();

    string db_database();

    string report_server_path();

    string report_server_user();

    string report_server_domain_user();

    string report_server_pwd();

    bool is_AutoTest_server();

    string db_suffix();

    string get_environment_variable(string name);

    bool get_environment_variable(string name, bool default_value);
  }

  public interface field_info_registrator_interface {
    void register(field_info_registry_interface field_info_registry_interface);
  }

  public interface field_info_registry_interface 
  {
    field_info this[string name] { get; set;}

    void register(field_info info);
  }

  /// <summary>
  /// Wraps forms-authentication settings and the steps for creating, encrypting, decrypting,
  /// renewing and validating tickets and building their cookie.
  /// </summary>
  public interface forms_authentication_interface
  {
    string forms_auth_cookie_name { get; }

    string FormsCookiePath { get; }

    bool RequireSSL { get; }
    
    int Timeout { get; }

    bool SlidingExpiration { get; }

    string LoginUrl { get; }

    FormsAuthenticationTicket make_ticket(string user_name, bool persistent, string user_data);

    String Encrypt(FormsAuthenticationTicket ticket);

    FormsAuthenticationTicket Decrypt(String packed_ticket);

    FormsAuthenticationTicket RenewTicketIfOld(FormsAuthenticationTicket ticket);

    bool ticket_valid(FormsAuthenticationTicket ticket);

    HttpCookie get_auth_cookie(FormsAuthenticationTicket ticket);

    bool request_requires_authorization();
    
    
    string get_complete_url(string login_url);

    bool accessing_login_page();
  }

  /// <summary>
  /// A Flags enum with implicit values not_set = 0, direct = 1 and queued = 2; combining direct and
  /// queued yields 3.
  /// </summary>
  [Flags]
  public enum mail_send_method {
    not_set,
    direct,
    queued
  }

  public interface mail_sender_interface {
    mail_message_receipt send(MailMessage m);

    mail_message_receipt send(mail_sender_options options, MailMessage m);
  }

  public interface non_unicode_custom_support_interface
  {
    bool is_enabled { get; }
    Encoding encoding { get; }
  }

  /// <summary>
  /// Serializable lets the value be stored with binary-serialized objects; ASC = 0, DESC = 1.
  /// </summary>
  [Serializable]
  public enum order_direction  {
    ASC,
    DESC
  };

  public interface process_info_provider_interface
  {
    string user_name {
      get;
    }

    string thread_user_name {
      get;
    }
  }

  /// <summary>
  /// support reports whether a property name is handled by this accessor; get_value and set_value
  /// read and write that property on the given object.
  /// </summary>
  public interface property_accessor_interface {
    bool support(string propertyName);

    object get_value(string propertyName, object obj);

    void set_value(string propertyName, object obj, object val);
  }

  public interface property_converter_interface
  {
    object to(Type to_type, object from);

    object from(Type type, object control_value_obj);
  }

  /// <summary>
  /// Declared without an access modifier, so it is internal to its assembly.
  /// </summary>
  enum search_type
  {
    property,
    field,
    data
  }

  /// <summary>
  /// exists and create let callers check for a session and start one; real_session exposes the
  /// wrapped object untyped.
  /// </summary>
  public interface session_state_interface
  {
    object real_session { get; }
    string SessionID { get; }
    int Timeout { get; }

    object this[string key] { get; set; }

    void Abandon();

    void Add(string key, object value);

    bool exists();

    void create();
  }

  public delegate string text_format_handler(string input);

  public interface thread_request_storage_interface
  {
    IDictionary storage { get; }
  }

  public interface user_settings_cookies_loader_interface
  {
    void delete_user_cookie(string cookie_name);

    string get_user_cookie_value(string cookie_name);

    void set_user_cookie_value(string cookie_name, object value);
  }

  public interface version_provider_interface {
    Version version { get; set; }
  }

  /// <summary>
  /// Delegate that takes a tuple and returns nothing.
  /// </summary>
  public delegate void void_data_method(tuple data);

  public delegate void void_method();

}

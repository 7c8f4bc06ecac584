/*
 * Gives a user the same roles that BUILTIN\Administrators holds on a Reporting Services 2005
 * server, in two scopes: the root folder and the system-wide policies. ssrs_helper builds the
 * web-service proxy from a base URL and calls details once for each scope. For each scope, details
 * reads the current policy list, appends an entry for the user that copies the administrator
 * roles, and writes the whole list back. If the user already has an entry, or the scope has no
 * administrator entry, that scope is left unchanged and no error is raised.
 */
using System;
using System.Collections;
using System.Net;

namespace torrirex.install.helper.bll 
{
  public static class ssrs_helper
  {
    public static void add_user_as_admin(string ssrs_url, string user)
    {
      ssrs.ReportingService2005 service = new ssrs.ReportingService2005();
      service.Url = ssrs_url.EndsWith("/") ? ssrs_url : ssrs_url + "/";
      service.Url = service.Url + "ReportService2005.asmx";
      // The calls run under the security context of the current process.
      service.Credentials = CredentialCache.DefaultCredentials;

      details.add_user_as_admin_to_home(service, user);
      details.add_user_as_admin_to_system_wide_settings(service, user);
    }

  }

  class details
  {
    public class role_assignment_already_exists_error : Exception
    {
      public role_assignment_already_exists_error()
        : base("Role assigment already exists.")
      {
      }
    }

    public class administrator_role_assignment_does_not_exist_in_existing_role_assignments_error : Exception
    {
      public administrator_role_assignment_does_not_exist_in_existing_role_assignments_error()
        : base("Administrator role assignment does not exists in existing role assignments.")
      {
      }
    }

    /// <summary>
    /// User names are compared as exact, case-sensitive strings, and on success the user's entry is
    /// the last element of the returned array.
    /// </summary>
    public static ssrs.Policy[] add_user_to_policies_as_administrator(ssrs.Policy[] policies, string user)
    {
      foreach (ssrs.Policy p in policies)
      {
        if (p.GroupUserName == user)
        {
          throw new role_assignment_already_exists_error();
        }
      }

      ssrs.Policy administrator_policy = null;
      foreach (ssrs.Policy p in policies)
      {
        // If more than one entry matches, the roles of the last one are used.
        if (p.GroupUserName == @"BUILTIN\Administrators")
        {
          administrator_policy = p;
        }
      }

      if (null != administrator_policy)
      {
        ArrayList list = new ArrayList(policies);
        ssrs.Policy new_policy = new ssrs.Policy() { GroupUserName = user, Roles = administrator_policy.Roles};
        list.Add(new_policy);
        return (ssrs.Policy[])list.ToArray(typeof(ssrs.Policy));

      }
      else
      {
        throw new administrator_role_assignment_does_not_exist_in_existing_role_assignments_error();
      }
    }

    public static void add_user_as_admin_to_home(ssrs.ReportingService2005 service, string user)
    {
      bool policy_inherit = false;
      ssrs.Policy[] policies = service.GetPolicies("/", out policy_inherit);
      try
      {
        ssrs.Policy[] new_policies = add_user_to_policies_as_administrator(policies, user);
        // The full list, old entries plus the new one, is passed back because the call sets the
        // complete policy list of the item.
        service.SetPolicies("/", new_policies);
      }
      catch(role_assignment_already_exists_error)
      {
        // "user role assigment already exist in role assignments"
      }
      catch (administrator_role_assignment_does_not_exist_in_existing_role_assignments_error)
      {
        // "administrator role assignment does not exists in existing role assignments"
      }
    }

    public static void add_user_as_admin_to_system_wide_settings(ssrs.ReportingService2005 service, string user)
    {
      try
      {
        // Errors from the service calls are not caught here and reach the caller; only the two
        // helper exceptions are swallowed.
        ssrs.Policy[] policies = service.GetSystemPolicies();

        ssrs.Policy[] new_policies = add_user_to_policies_as_administrator(policies, user);
        service.SetSystemPolicies(new_policies);
      }
      catch (role_assignment_already_exists_error)
      {
        // "user role assigment already exist in role assignments"
      }
      catch (administrator_role_assignment_does_not_exist_in_existing_role_assignments_error)
      {
        // "administrator role assignment does not exists in existing role assignments"
      }
    }
  }
}

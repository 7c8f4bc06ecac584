// Stand-in for the SSRS ReportService2005 web-service proxy that ssrs_helper calls. No report server
// is here: each server (by Url) keeps its policies in this process, starting as a fresh server holds
// them (BUILTIN\Administrators with its roles on "/" and at system level), and keeps what Set... is given.
using System.Collections.Generic;
using System.Net;

namespace torrirex.install.helper.bll.ssrs
{
  public class Role
  {
    public string Name { get; set; }
  }

  public class Policy
  {
    public string GroupUserName { get; set; }
    public Role[] Roles { get; set; }
  }

  public class ReportingService2005
  {
    private const string system_item = "";
    private static readonly Dictionary<string, Dictionary<string, Policy[]>> servers =
      new Dictionary<string, Dictionary<string, Policy[]>>();

    public string Url { get; set; }
    public ICredentials Credentials { get; set; }

    public Policy[] GetPolicies(string Item, out bool InheritParent)
    {
      InheritParent = Item != "/";
      return get(Item);
    }

    public void SetPolicies(string Item, Policy[] Policies)
    {
      server()[Item] = Policies;
    }

    public Policy[] GetSystemPolicies()
    {
      return get(system_item);
    }

    public void SetSystemPolicies(Policy[] Policies)
    {
      server()[system_item] = Policies;
    }

    private Policy[] get(string item)
    {
      Policy[] policies;
      if (!server().TryGetValue(item, out policies))
      {
        string role = item == system_item ? "System Administrator" : "Content Manager";
        policies = new[] { new Policy { GroupUserName = @"BUILTIN\Administrators", Roles = new[] { new Role { Name = role } } } };
        server()[item] = policies;
      }
      return policies;
    }

    private Dictionary<string, Policy[]> server()
    {
      lock (servers)
      {
        Dictionary<string, Policy[]> items;
        if (!servers.TryGetValue(Url, out items))
          servers[Url] = items = new Dictionary<string, Policy[]>();
        return items;
      }
    }
  }
}

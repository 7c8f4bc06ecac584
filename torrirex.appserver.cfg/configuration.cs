/*
 * Contract for an application-server instance configuration: instance name, system identifier,
 * database and network settings, and a load step that fills them.
 */
using torrirex.appserver.cfg.databases;
using torrirex.appserver.cfg.network;

using torrirex.appserver.cfg;

namespace torrirex.appserver.cfg {
  public interface configuration {
    string instance_name { get; }
    system_id system_id { get; }
    databases.configuration databases { get; }
    network_settings network_settings { get; }

    void load();
  }
}

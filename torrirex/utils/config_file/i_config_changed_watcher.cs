/*
 * Callback contract that receives the config settings after a change.
 */
using torrirex.utils;
using torrirex.config_file;


namespace torrirex.utils.config_file {
  public interface i_config_changed_watcher {
    void config_changed(config_settings_interface result);
  }

}

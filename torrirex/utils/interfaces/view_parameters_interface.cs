/*
 * Holds list view state: sort orders, paging parameters, current page, a paging switch and a
 * read-only line maximum.
 */
using torrirex.utils;

namespace torrirex.utils.interfaces {
  public interface view_parameters_interface {
    orderby_collection sort_orders { get;set; }

    paging_params paging_params { get; }

    int current_page { get; set; }

    bool paging_enabled { get; set; }

    int max_lines { get; }
  }
}

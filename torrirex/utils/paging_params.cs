/*
 * Mutable page size and page number for paged queries; both start at zero and are not validated.
 */
namespace torrirex.utils
{
    public class paging_params
    {
        public paging_params()
        {
        }

        public int page_size
        {
            get { return page_size_; }
            set { page_size_ = value; }
        }

        private int page_size_;

        public int page_num
        {
            get { return page_num_; }
            set { page_num_ = value; }
        }

        private int page_num_;
    }
}

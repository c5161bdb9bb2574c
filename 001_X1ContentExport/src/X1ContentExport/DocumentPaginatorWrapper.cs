/*
 * Wraps another paginator so that each of its pages is drawn inside a new visual, moved right by
 * margin.Width and down by margin.Height, and reported at pageSize. Page count, validity and
 * source all come straight from the wrapped paginator, so only GetPage and PageSize differ from
 * it.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace X1ContentExport
{
    /// <summary>
    /// Prints the pages of another paginator on pages of pageSize, each moved in by the margin.
    /// </summary>
    public class DocumentPaginatorWrapper : DocumentPaginator
    {
        private readonly DocumentPaginator paginator;
        private Size pageSize;
        private readonly Size margin;

        public DocumentPaginatorWrapper(DocumentPaginator paginator, Size pageSize, Size margin)
        {
            this.paginator = paginator;
            this.pageSize = pageSize;
            this.margin = margin;
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            DocumentPage page = paginator.GetPage(pageNumber);

            ContainerVisual visual = new ContainerVisual();
            visual.Children.Add(page.Visual);
            // WPF units are 1/96 inch, so a margin of 48 by 48 moves the content half an inch in
            // from the left and top; nothing is offset from the right or bottom.
            visual.Transform = new TranslateTransform(margin.Width, margin.Height);

            // The bleed and content boxes are the inner page's own and are not shifted by the
            // margin.
            return new DocumentPage(visual, pageSize, page.BleedBox, page.ContentBox);
        }

        public override bool IsPageCountValid
        {
            get { return paginator.IsPageCountValid; }
        }

        public override int PageCount
        {
            get { return paginator.PageCount; }
        }

        public override Size PageSize
        {
            get { return pageSize; }
            // This changes only the size reported for each wrapped page; the inner paginator keeps
            // its own PageSize.
            set { pageSize = value; }
        }

        public override IDocumentPaginatorSource Source
        {
            get { return paginator.Source; }
        }
    }
}

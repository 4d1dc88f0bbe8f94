using System.Windows.Forms;

namespace Galdetor.Gui.Component
{
    /// <summary>
    /// Class RowTabPage
    /// 
    /// A tap page containg one column in a table layout panel which makes it 
    /// possible to enumerate in rows. Vertical scroll bars is added whenever needed.
    /// </summary>
    public class RowTabPage : TabPage
    {
        private TableLayoutPanel layoutPanel;

        /// <summary>
        /// Constructor, tab name is stored as <paramref name="tabNumber"/>,
        /// and the text is the <paramref name="tabNumber"/>
        /// </summary>
        /// <param name="tabNumber">the page number that idetifies the tab and also its text</param>
        public RowTabPage(int tabNumber)
            : base(tabNumber.ToString())
        {
            // The name is set to the number as well, so the page can be found by its number in a
            // TabControl's page collection.
            this.Name = tabNumber.ToString();

            this.Initialize();          
        }

        /// <summary>
        /// Constructor, tab name is stored as <paramref name="name"/>, and 
        /// the text is the <paramref name="title"/>
        /// </summary>
        /// <param name="name">the tab name</param>
        /// <param name="title">the tab/page title/text</param>
        public RowTabPage(string name, string title)
            : base(title)
        {
            this.Name = name;

            this.Initialize();
        }

        /// <summary>
        /// One full-width column that grows by rows, so each added control takes a new row and the
        /// panel scrolls vertically once rows exceed the page height.
        /// </summary>
        private void Initialize()
        {
            layoutPanel = new TableLayoutPanel();
            layoutPanel.Dock = DockStyle.Fill;
            layoutPanel.ColumnCount = 1;
            layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100.0f));
            layoutPanel.GrowStyle = TableLayoutPanelGrowStyle.AddRows;
            layoutPanel.AutoScroll = true;
            this.Controls.Add(layoutPanel);
        }

        /// <summary>
        /// Add <paramref name="control"/> at ihe bottom of the tab page
        /// </summary>
        /// <param name="control">control to be added</param>
        public void AddControl(Control control)
        {
            // No row or column is given, so the control goes into the next free cell, which with
            // one column is the next row at the bottom.
            layoutPanel.Controls.Add(control);
        }
    }
}

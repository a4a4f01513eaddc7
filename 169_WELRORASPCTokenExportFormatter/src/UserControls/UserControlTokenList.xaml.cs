using System.ComponentModel;
using System.Windows.Controls;

namespace WELRORA.SPCTokenExportFormatter.UserControls
{
    /// <summary>
    /// One section of an export format (file name, header, ...): the editor of each of its
    /// tokens in list order, rebuilt whenever the list changes.
    /// </summary>
    public partial class UserControlTokenList : UserControl
    {
        private readonly BindingList<ISPCToken> _tokens;

        public UserControlTokenList()
        {
            InitializeComponent();
        }

        public UserControlTokenList(BindingList<ISPCToken> tokens, SPCTokenFormatter formatter)
            : this()
        {
            _tokens = tokens;
            DataContext = formatter;
            if (_tokens != null)
            {
                _tokens.ListChanged += (s, e) => ShowTokens();
            }
            ShowTokens();
        }

        private void ShowTokens()
        {
            itemsTokens.Items.Clear();
            if (_tokens == null)
            {
                return;
            }
            foreach (ISPCToken token in _tokens)
            {
                itemsTokens.Items.Add(token.GetUIElement());
            }
        }
    }
}

using System.Windows.Forms;

namespace Valvanix.BasecampBugReporter
{
    /// <summary>
    /// Shown after the browser sign-in opens: takes the access token and refresh token that the
    /// sign-in page shows.
    /// </summary>
    public partial class AuthorizationForm : Form
    {
        public string AuthToken => textBoxAuthToken.Text;
        public string RefreshToken => textBoxRefreshToken.Text;

        public AuthorizationForm()
        {
            InitializeComponent();
        }
    }
}

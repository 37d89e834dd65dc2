/*
 * Constructs the theme, loading its markup through InitializeComponent.
 */
namespace DorveNo
{
    public partial class Theme
    {
        public Theme()
        {
            InitializeComponent();
        }
    }
}

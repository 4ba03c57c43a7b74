namespace LicenseManager
{
    public partial class App
    {
    }
}

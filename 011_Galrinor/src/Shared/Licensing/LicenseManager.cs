namespace Galrinor.Shared
{
    // PENDING (issue 11): the declaration the callers compile against; its work is still to be written.
    public class LicenseManager
    {
        public LicenseManager(string customerCd)
        {
        }

        public event EventHandler<LicenseActivatedEventArgs> LicenseActivated;

        public event EventHandler<EventArgs> LicenseDeactivated;

        public event EventHandler<LicenseActivatedEventArgs> LicenseReactivated;

        public bool IsStarted { get; private set; }

        public void Start() => throw new NotImplementedException();

        public LicenseResult Deactiveate() => throw new NotImplementedException();

        public LicenseResult Reactivation() => throw new NotImplementedException();
    }

    public class LicenseResult
    {
        public string ErrorCode { get; set; }

        public string ErrorMessage { get; set; }
    }
}

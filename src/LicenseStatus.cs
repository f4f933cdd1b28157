namespace LayerView {
	/// <summary>
	/// Licence and activation states.
	/// </summary>
	public enum LicenseStatus
	{
		Trial,
		TrialExpired,
		LicensedUnactivated,
		ActivationExpired,
		LicensedActivated,
		LicenseExpired
	}
}

/*
 * Decides whether the current Windows user may restart a service by reading the service's DACL and
 * asking advapi32 for the rights that ACL grants the user's SID. CanRestartService calls
 * GetServiceAccessRights by name, which opens a ServiceController, takes the current identity and
 * hands both to the private overload that does the Win32 work. Any failure along that path throws,
 * and CanRestartService then falls back to ProcessHelper.IsElevated().
 */
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using ServiceStack.Logging;

namespace cyvivan.Connect.ServiceInterface.Core.Helper;

public class PermissionsHelper
{
	private static ILog s_log = LogManager.GetLogger(typeof(PermissionsHelper));

	private enum MULTIPLE_TRUSTEE_OPERATION : int
	{
		NO_MULTIPLE_TRUSTEE,
		TRUSTEE_IS_IMPERSONATE,
	}

	/// <summary>
	/// Bit values of the Win32 service access rights, so the uint from GetEffectiveRightsFromAcl
	/// casts straight to this flags enum.
	/// </summary>
	[Flags]
	public enum ServiceAccessRights : uint
	{
		QueryConfig = 0x000001,
		ChangeConfig = 0x000002,
		QueryStatus = 0x000004,
		EnumerateDependents = 0x000008,
		Start = 0x000010,
		Stop = 0x000020,
		PauseContinue = 0x000040,
		Interrogate = 0x000080,
		UserDefinedControl = 0x000100,
		Delete = 0x10000,
		ReadControl = 0x20000,
		WriteDac = 0x40000,
		WriteOwner = 0x80000,
		Synchronize = 0x100000,
		AccessSystemSecurity = 0x1000000,
		GenericAll = 0x10000000,
		GenericExecute = 0x20000000,
		GenericWrite = 0x40000000,
		GenericRead = 0x80000000
	}

	/// <summary>
	/// Field order mirrors the native TRUSTEE structure passed by ref to advapi32, so the fields
	/// must not be reordered.
	/// </summary>
	private struct TRUSTEE
	{
		public IntPtr pMultipleTrustee;
		public MULTIPLE_TRUSTEE_OPERATION MultipleTrusteeOperation;
		public TRUSTEE_FORM TrusteeForm;
		public TRUSTEE_TYPE TrusteeType;
		public IntPtr ptstrName;
	}

	private enum TRUSTEE_FORM
	{
		TRUSTEE_IS_SID,
		TRUSTEE_IS_NAME,
		TRUSTEE_BAD_FORM,
		TRUSTEE_IS_OBJECTS_AND_SID,
		TRUSTEE_IS_OBJECTS_AND_NAME,
	}

	private enum TRUSTEE_TYPE
	{
		TRUSTEE_IS_UNKNOWN,
		TRUSTEE_IS_USER,
		TRUSTEE_IS_GROUP,
		TRUSTEE_IS_DOMAIN,
		TRUSTEE_IS_ALIAS,
		TRUSTEE_IS_WELL_KNOWN_GROUP,
		TRUSTEE_IS_DELETED,
		TRUSTEE_IS_INVALID,
		TRUSTEE_IS_COMPUTER,
	}

	[DllImport("advapi32.dll")]
	static extern uint GetEffectiveRightsFromAcl(byte[] pacl, ref TRUSTEE pTrustee, ref uint pAccessRights);

	[DllImport("advapi32.dll", SetLastError = true)]
	static extern void BuildTrusteeWithSid(ref TRUSTEE pTrustee, byte[] sid);

	[DllImport("advapi32.dll", SetLastError = true)]
	static extern bool QueryServiceObjectSecurity(SafeHandle serviceHandle, SecurityInfos secInfo, byte[] lpSecDesrBuf, uint bufSize, out uint bufSizeNeeded);

	/// <summary>
	/// Returns true only if both Start and Stop are granted; on any exception it logs and returns
	/// whether the process is elevated instead.
	/// </summary>
	public static bool CanRestartService(string serviceName)
	{
		try
		{
			var result = GetServiceAccessRights(serviceName);

			s_log.Debug($"Permission for service '{serviceName}' retrieved: {result}");
			// HasFlag needs both bits: rights of 0x30 give true, while 0x10, Start alone, gives
			// false.
			return result.HasFlag(ServiceAccessRights.Start | ServiceAccessRights.Stop);
		}
		catch (Exception e)
		{
			s_log.Error("Could not check service permissions for " + serviceName + ". Falling back to IsElevated() check...", e);
			return ProcessHelper.IsElevated();
		}
	}

	public static ServiceAccessRights GetServiceAccessRights(string serviceName)
	{
		using var svcController = new ServiceController(serviceName);
		return GetServiceAccessRights(svcController);
	}

	public static ServiceAccessRights GetServiceAccessRights(ServiceController serviceController)
	{
		var windowsIdentity = WindowsIdentity.GetCurrent(TokenAccessLevels.Duplicate | TokenAccessLevels.Query);
		return GetServiceAccessRights(serviceController, windowsIdentity);
	}

	private static ServiceAccessRights GetServiceAccessRights(ServiceController serviceController, WindowsIdentity windowsIdentity)
	{
		byte[] psd = new byte[0];
		uint bufSizeNeeded;

		// The first call passes an empty buffer and size 0; it fails with error 122 and reports in
		// bufSizeNeeded the size used for the second call.
		bool ok = QueryServiceObjectSecurity(serviceController.ServiceHandle, SecurityInfos.DiscretionaryAcl, psd, 0, out bufSizeNeeded);
		if (!ok)
		{
			int err = Marshal.GetLastWin32Error();
			if (err == 122) // ERROR_INSUFFICIENT_BUFFER
			{
				// expected; now we know bufsize
				psd = new byte[bufSizeNeeded];
				ok = QueryServiceObjectSecurity(serviceController.ServiceHandle, SecurityInfos.DiscretionaryAcl, psd, bufSizeNeeded, out bufSizeNeeded);
			}
			else
			{
				throw new InvalidOperationException("error calling QueryServiceObjectSecurity() to get DACL for Service: error code=" + err.ToString());
			}
		}
		// Reached only when the second call also fails; any other error from the first call has
		// already thrown above.
		if (!ok)
		{
			throw new InvalidOperationException("error calling QueryServiceObjectSecurity(2) to get DACL for Service: error code=" + Marshal.GetLastWin32Error().ToString());
		}
		// obtain SecurityDescriptor class for the service, to get the DACL part
		RawSecurityDescriptor ssd = new RawSecurityDescriptor(psd, 0);
		RawAcl racl = ssd.DiscretionaryAcl;

		// raw ACL to binary form for the next API calls
		DiscretionaryAcl acl = new DiscretionaryAcl(false, false, racl);
		byte[] abACL = new byte[acl.BinaryLength];
		acl.GetBinaryForm(abACL, 0);
		// windowsIdentity.User gives the SID whose binary form BuildTrusteeWithSid wraps into the
		// trustee.
		SecurityIdentifier securityId = (windowsIdentity.User);
		byte[] sidBytes = new byte[securityId.BinaryLength];
		securityId.GetBinaryForm(sidBytes, 0);

		var trustee = new TRUSTEE();
		BuildTrusteeWithSid(ref trustee, sidBytes);

		uint res = 0;
		// res starts at 0 and receives the effective access mask, read as a set of
		// ServiceAccessRights bits.
		GetEffectiveRightsFromAcl(abACL, ref trustee, ref res);

		return (ServiceAccessRights)res;
	}
}

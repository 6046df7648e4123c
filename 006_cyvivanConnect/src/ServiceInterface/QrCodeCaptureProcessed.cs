/*
 * Declares two enums: QR processing strategies with Default as zero, and three connection states.
 */
namespace cyvivan.Connect.ServiceInterface
{
	public enum QrCodeProcessingStrategy
	{
		Default,
		SepaMandateRecurrring,
		SepaMandateOnetime,
		PrivacyPolicyConsent
	}
}

namespace cyvivan.Connect.ServiceInterface.QrCode
{
	public enum ConnectionState
	{
		Disconnected,
		Connected,
		Reconnected
	}
}

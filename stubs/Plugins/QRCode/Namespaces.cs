// Stand-in for the QR code scanner plugin: its namespace is imported by the game, no type of it is used.
namespace QRCode
{
	internal static class NamespacePlaceholder
	{
	}
}

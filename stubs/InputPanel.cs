// Stand-in for the handheld's soft input panel (on-screen keyboard), a device this machine
// lacks: it only keeps the Enabled state that the program sets.
namespace Microsoft.WindowsCE.Forms
{
	public class InputPanel
	{
		public bool Enabled { get; set; }
	}
}

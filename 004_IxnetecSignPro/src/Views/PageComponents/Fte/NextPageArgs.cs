/*
 * Event data holding a control name and a direction string.
 */
using System;

namespace Ixnetec.SignPro.Views.PageComponents.Fte
{
	public class NextPageArgs : EventArgs
	{
		public string ControlName { get; set; }
		public string Direction { get; set; }
	}
}

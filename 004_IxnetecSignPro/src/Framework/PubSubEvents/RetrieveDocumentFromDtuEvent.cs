/*
 * Prism event whose payload pairs a string-to-double dictionary with a WindowState value.
 */
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Ixnetec.SignPro.Framework.PubSubEvents
{
	public class RetrieveDocumentFromDtuEvent : PubSubEvent<Tuple<Dictionary<string, double>, WindowState>>
	{
	}
}

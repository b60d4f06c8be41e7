/*
 * Prism event whose payload pairs an ApiParameterModel with a PdfDocumentModel.
 */
using Prism.Events;
using System;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enterprise;

namespace Ixnetec.SignPro.Framework.PubSubEvents
{
	public class APIStartedEvent : PubSubEvent<Tuple<ApiParameterModel, PdfDocumentModel>>
	{
	}
}

using System;
using System.Collections;
using System.Collections.Generic;

using CefSharp;
using CefSharp.Enums;

namespace ACDMiniClient
{
	public class DragHandler : IDragHandler, IDisposable
	{
		bool IDragHandler.OnDragEnter(IWebBrowser chromiumWebBrowser, IBrowser browser, IDragData dragData, DragOperationsMask mask)
		{
			return false;
		}

		void IDragHandler.OnDraggableRegionsChanged(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IList<DraggableRegion> regions)
		{
		}

		public void Dispose()
		{
		}
	}

}

using System.Collections.Generic;

using CefSharp;

namespace ACDMiniClient
{
	public class TempFileDialogHandler : IDialogHandler
	{
		bool IDialogHandler.OnFileDialog(IWebBrowser chromiumWebBrowser, IBrowser browser, CefFileDialogMode mode, string title, string defaultFilePath, IReadOnlyCollection<string> acceptFilters, IReadOnlyCollection<string> acceptExtensions, IReadOnlyCollection<string> acceptDescriptions, IFileDialogCallback callback)
		{
			return false;
		}
	}
}

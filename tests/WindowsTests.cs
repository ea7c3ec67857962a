// Window jobs through WindowsController as the game opens them: the map's level start window,
// info, buy lives, exit, lose, and the windows that only the host's "open" places.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class WindowsTests
{
	private static string[] Texts(Component window)
	{
		return window.GetComponentsInChildren<TextMesh>().Select(t => t.text).Where(t => !string.IsNullOrEmpty(t)).ToArray();
	}

	[Fact]
	public void BuyLivesRefillsForCoinsOrSaysTheCoinsAreTooFew()
	{
		var app = TestSupport.Start();
		Engine.LastException = null; // TEMP
		var window = app.WindowsController.ShowWindow(WindowType.BuyLives) as BuyLivesWindow;
		bool closed = false;
		window.Init(BuyLivesReason.Retry, () => closed = true);
		TestSupport.Run(TestSupport.Step);

		TestSupport.Click("BuyButton");
		Assert.Null(Engine.LastException);
		Assert.False(closed);
		Assert.Contains(LangManager.GetText(LangElement.NotEnoughCoinsMessage), Texts(window));
	}
}

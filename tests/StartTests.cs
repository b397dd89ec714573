using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void TheStartReachesTheMenuWithTheServersAccount()
	{
		GameStart.ToMenu();

		Assert.Equal("Menu", EngineHost.ActiveScene);
		Assert.Contains("ServerUpdate", GameStart.Server.Commands);
		Assert.True(AccountManager.Instance.AccountID != 0);
		Assert.Same(CharacterManager.Instance.SelectedCharacter, MenuManager.Instance.Player.CurrentCharacter);
		Assert.Equal(0, EngineHost.ExceptionCount);
	}
}

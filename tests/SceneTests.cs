/*
 * Checks menu navigation, the two-player type selection and deal, the bot's fixed deck in single
 * player, and the UI sample scene's dropdowns and input fields, all through `Host` commands and
 * their printed output. `Deck` reads `RoundControl`'s private lists of undealt cards by
 * reflection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in is one static scene, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SceneTests
{
    [Fact]
    public void MenuLoadsEachSceneAndGoesBack()
    {
        var host = new Host();
        Assert.StartsWith("[Battle]", host.Run("press Battle"));
        // Both escape and Return lead back to the menu; Quit only sets `host.quit`.
        Assert.StartsWith("[StartMenu]", host.Run("key escape"));
        Assert.StartsWith("[SinglePlayer]", host.Run("press SinglePlayer"));
        Assert.StartsWith("[StartMenu]", host.Run("press Return"));
        host.Run("press Quit");
        Assert.True(host.quit);
    }

    [Fact]
    public void TwoPlayersChooseFourTypesEachThenTheDeal()
    {
        var host = new Host();
        host.Run("press Battle");
        Assert.Contains("selected: 0 |", host.Run("press SelectType 0"));
        // A second press of the same type deselects it.
        Assert.Contains("selected:  |", host.Run("press SelectType 0"));
        foreach (var type in new[] { 0, 1, 2 }) host.Run("press SelectType " + type);
        // With only three types chosen Confirm does nothing and player 1 is still choosing.
        Assert.Contains("choosing: Player 1", host.Run("press Confirm"));
        host.Run("press SelectType 3");
        // A fifth type is ignored once four are selected.
        Assert.Contains("selected: 0 1 2 3 |", host.Run("press SelectType 4"));
        Assert.Contains("options at 0", host.Run("press Left"));
        // Four quick presses move the options only one step, since the move needs the wait to
        // finish.
        foreach (var step in Enumerable.Range(0, 4)) host.Run("press Right");
        Assert.Contains("options at 1", host.Run("wait 1"));
        foreach (var step in Enumerable.Range(0, 3)) { host.Run("press Right"); host.Run("wait 1"); }
        // Three more steps from 1 stop at 3.
        Assert.Contains("options at 3", host.Run("wait 1"));
        Assert.Contains("choosing: Player 2 | selected:  | options at 0", host.Run("press Confirm"));
        foreach (var type in new[] { 2, 3, 4, 5 }) host.Run("press SelectType " + type);
        host.Run("press Confirm");
        host.Run("wait 3");

        // Player 2 is dealt one more card than player 1, the Mana card, and starts with one less
        // mana.
        Assert.Equal(new[] { 4, 5 }, host.players.Select(p => p.inHand.Count));
        Assert.Equal("Mana(Clone)", host.players[1].inHand.Last().name);
        Assert.Equal(new[] { 3, 2 }, host.players.Select(p => p.mana));
        // Decks of 3 + 3 + 2 + 2 and 2 + 2 + 2 + 2 copies, less the four dealt.
        Assert.Equal(6, Deck(host, "P1cards").Count);
        Assert.Equal(4, Deck(host, "P2cards").Count);
    }

    [Fact]
    public void SinglePlayerGivesTheBotTroopersSnipersMedicsAndGuards()
    {
        var host = new Host();
        host.Run("press SinglePlayer");
        foreach (var type in new[] { 0, 1, 2, 3 }) host.Run("press SelectType " + type);
        host.Run("press Confirm");
        host.Run("wait 3");

        // Hand cards carry "(Clone)" while the undealt list holds the prefabs, so the suffix is
        // stripped before comparing.
        var bot = host.players[1].inHand.Select(c => c.name.Replace("(Clone)", "")).Concat(Deck(host, "P2cards").Select(c => c.name));
        // The bot gets this deck although player 1 chose types 0 to 3.
        Assert.Equal("Guard Guard Mana Medic Medic Sniper Sniper Trooper Trooper Trooper", string.Join(" ", bot.OrderBy(n => n)));
        // Here the bot, player 2, starts with more mana than player 1, the reverse of the
        // two-player scene.
        Assert.Equal(new[] { 2, 3 }, host.players.Select(p => p.mana));
    }

    [Fact]
    public void DropdownSampleShowsBothValuesOrAnError()
    {
        var host = new Host("UI");
        // Without a selection the button shows the error.
        Assert.Contains("Error: Please make a selection", host.Run("press OnButtonClick"));
        host.Run("select 1 2");
        host.Run("select 2 1");
        // The two chosen values are shown in dropdown order.
        Assert.Contains("Selected values: 2 - 1", host.Run("press OnButtonClick"));
    }

    [Fact]
    public void DigitFieldKeepsOnlyDigits()
    {
        // The letter and the dash are dropped, leaving 12.
        Assert.Contains("digit field: 12\n", new Host("UI").Run("type digit a1-2"));
    }

    [Fact]
    public void PhoneFieldFormatsDigitsAndRejectsOthers()
    {
        // The letter is rejected and the ten digits take the phone layout.
        Assert.EndsWith("phone field: (123) 456-7890", new Host("UI").Run("type phone 123x4567890"));
    }

    /// <summary>
    /// The field is a private list of the cards still undealt for that player.
    /// </summary>
    static List<GameObject> Deck(Host host, string field) =>
        (List<GameObject>)typeof(RoundControl).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host.round);
}

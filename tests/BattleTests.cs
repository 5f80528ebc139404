/*
 * Drives a `Host` through text commands ("press", "click", "wait") to set up battles and checks
 * card play, mana, attacks, healing, shielding, turn changes, the bot and the end of a game.
 * `Battle` loads a scene and has each player choose types through `Choose`, which writes the
 * private `typeNum` counts by reflection before each Confirm. `Play` and `Attack` turn a card name
 * or board slot into click sequences. `Facing` builds the common one-card-each position.
 * Assertions read the live state straight from `host.players`, `host.boards` and `host.round`.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class BattleTests
{
    /// <summary>
    /// Each constant is both an index into the six-entry `typeNum` array and the argument to
    /// SelectType, so the order must match the game's type list.
    /// </summary>
    const int Soldier = 0, Trooper = 1, Sniper = 2, Gatling = 3, Medic = 4, Guard = 5;

    // Each player's deck gets the copies named (typeNum, set before Confirm as the inspector would), or
    // the prefabs' own with types 0 to 3 where none are named.
    static Host Battle(string scene, (int type, int copies)[] deck1, (int type, int copies)[] deck2 = null)
    {
        var host = new Host();
        // Only the two-player scene asks for a second deck; in SinglePlayer the bot's deck is
        // built by the game, as `SceneTests` checks.
        host.Run("press " + scene);
        Choose(host, deck1);
        if (scene == "Battle") Choose(host, deck2);
        // Three seconds lets the deal finish before a test looks at hands or mana.
        host.Run("wait 3");
        return host;
    }

    static void Choose(Host host, (int type, int copies)[] deck)
    {
        // A null or empty deck writes no `typeNum`, so the prefabs' own counts stay and the four
        // lowest types are picked.
        deck ??= new (int, int)[0];
        if (deck.Length > 0)
        {
            var typeNum = new int[6];
            // A type named twice keeps its last count; unnamed types stay at zero copies.
            foreach (var (type, copies) in deck) typeNum[type] = copies;
            // Runs before every Confirm, so the second player's call overwrites the first player's
            // counts on the same `RoundControl`.
            typeof(RoundControl).GetField("typeNum", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(host.round, typeNum);
        }
        // SelectType toggles, so `Distinct` keeps a type from being pressed twice and deselected;
        // named types go first, then the lowest unused ones fill up to four, e.g. Soldier and
        // Medic give 0, 4, 1, 2.
        foreach (var type in deck.Select(d => d.type).Concat(Enumerable.Range(0, 6)).Distinct().Take(4))
            host.Run("press SelectType " + type);
        host.Run("press Confirm");
    }

    // The first card of that name in player (0 or 1)'s hand goes to the board.
    static string Play(Host host, int player, string name)
    {
        // The empty name matches by prefix, so it selects the first card in the hand; hand slots
        // are numbered from 0 as `h1.i` and `h2.i`.
        host.Run($"click h{player + 1}.{host.players[player].inHand.FindIndex(c => c.name.StartsWith(name))}");
        // Clicking empty space drops the selected card onto the board; its output carries the
        // updated UI line that tests check.
        return host.Run("click none");
    }

    static void Attack(Host host, string card, string target)
    {
        host.Run("click " + card);
        host.Run("click " + target);
        // Three seconds lets the attack resolve before HP is read.
        host.Run("wait 3");
    }

    static string Turn(Host host) => host.Run("press SwitchPlayer");
    static GameObject Slot(Host host, int player, int slot) => host.boards[player].cards[slot];
    static int Hp(Host host, int player, int slot) => Slot(host, player, slot).GetComponent<CardStatus>().HP;

    // Player 1 plays its card, player 2 its card, and player 1's turn comes round again.
    static Host Facing(int type1, int type2)
    {
        // Nine copies of one type and mana forced to 9 let each side afford its card; two turn
        // switches return control to player 1 with both cards in slot 0.
        var host = Battle("Battle", new[] { (type1, 9) }, new[] { (type2, 9) });
        host.players[0].mana = 9;
        Play(host, 0, "");
        Turn(host);
        host.players[1].mana = 9;
        Play(host, 1, "");
        Turn(host);
        return host;
    }

    [Fact]
    public void PlayingACardPutsItOnTheBoardCentredForItsCost()
    {
        var host = Battle("Battle", new[] { (Soldier, 9) }, new[] { (Soldier, 9) });
        // Player 1 starts with 3 mana and a Soldier costs 1, so 3 - 1 = 2.
        Assert.Contains("UI: Player 1, Mana 2", Play(host, 0, "Soldier"));
        Play(host, 0, "Soldier");
        // A card played while the board still moves is placed in its slot at once.
        Assert.Equal(1.6f, Slot(host, 0, 1).transform.localPosition.x, 0.01f);
        host.Run("wait 1");
        // `count` is the index of the last card, so -1 means an empty board and `count + 1` is the
        // number of cards; 4 dealt less 2 played leaves 2 in hand.
        Assert.Equal(new[] { 2, 2 }, new[] { host.boards[0].count + 1, host.players[0].inHand.Count });
        // Two cards sit centred at -1.6 and +1.6 once the board stops moving.
        Assert.Equal(-1.6f, Slot(host, 0, 0).transform.localPosition.x, 0.01f);
        Assert.Equal(1.6f, Slot(host, 0, 1).transform.localPosition.x, 0.01f);
    }

    [Fact]
    public void ACardStaysInTheHandWithoutManaAfterARightClickOrWithSevenOnTheBoard()
    {
        var host = Battle("Battle", new[] { (Soldier, 20) }, new[] { (Soldier, 20) });
        var player = host.players[0];
        // With no mana the first play fails; then a right-click drops the selection, so the later
        // left click on empty space plays nothing.
        player.mana = 0;
        Play(host, 0, "Soldier");
        host.Run("click h1.0");
        host.Run("click none right");
        host.Run("click none");
        Assert.Equal(-1, host.boards[0].count);
        while (host.boards[0].count < 6)
        {
            // An empty hand is refilled by passing through a turn of each player.
            if (player.inHand.Count == 0) { Turn(host); Turn(host); }
            player.mana = 9;
            Play(host, 0, "Soldier");
        }
        Turn(host);
        Turn(host);
        Play(host, 0, "Soldier");
        // Index 6 is the seventh card, so the eighth Soldier stays in the hand.
        Assert.Equal(new[] { 6, 1 }, new[] { host.boards[0].count, player.inHand.Count });
    }

    [Fact]
    public void TheManaCardGivesOneManaAndIsGone()
    {
        var host = Battle("Battle", new[] { (Soldier, 20) }, new[] { (Soldier, 20) });
        var player = host.players[1];
        Turn(host);
        // Turns are passed until player 2 holds seven cards, which must include its Mana card.
        while (player.inHand.Count < 7) { Turn(host); Turn(host); }
        Play(host, 1, "Mana");
        // The Mana card adds one mana and leaves the hand without reaching the board.
        Assert.Equal(new[] { 4 + 1, 6, -1 }, new[] { player.mana, player.inHand.Count, host.boards[1].count });
        Turn(host);
        Turn(host);
        Assert.Equal(7, player.inHand.Count);
    }

    // The deck's last entry (a medic after four soldiers) can be dealt while others remain.
    [Fact]
    public void TheDealCanDrawTheDecksLastCard()
    {
        var deck = new[] { (Soldier, 4), (Medic, 1) };
        // The deal is random, so up to eight fresh battles are tried and the test passes if any
        // hand holds the Medic.
        Assert.Contains(Enumerable.Range(0, 8), game => Battle("Battle", deck, deck).players.Any(p => p.inHand.Any(c => c.name.StartsWith("Medic"))));
    }

    // The attacker's HP, the target's HP and the tally of damage that player 1 dealt.
    [Theory]
    [InlineData(Guard, Soldier, 6 - 2, 2 - 1, 1)]
    [InlineData(Trooper, Guard, 3, 6 - 2, 2)]
    [InlineData(Sniper, Guard, 2, 6 - 4, 4)]
    public void AnAttackDealsDamageOnceATurn(int attacker, int target, int attackerHp, int targetHp, int dealt)
    {
        var host = Facing(attacker, target);
        Attack(host, "b1.0", "b2.0");
        // `actions` at 0 after one attack is why the second attack leaves the target's HP
        // unchanged.
        Assert.Equal(new[] { attackerHp, targetHp, dealt, 0 }, new[] { Hp(host, 0, 0), Hp(host, 1, 0), host.round.p1dmg, Slot(host, 0, 0).GetComponent<Card>().actions });
        Attack(host, "b1.0", "b2.0");
        Assert.Equal(targetHp, Hp(host, 1, 0));
    }

    [Fact]
    public void TheGatlingGunnerHitsEveryEnemyCardAndTheHero()
    {
        var host = Facing(Gatling, Soldier);
        Turn(host);
        Play(host, 1, "Soldier");
        Turn(host);
        Attack(host, "b1.0", "b2.1");
        // The Gatling's attack takes each Soldier to 1 HP and the hero from 50 to 49.
        Assert.Equal(new[] { 1, 1, 49 }, new[] { Hp(host, 1, 0), Hp(host, 1, 1), host.players[1].playerhp });
    }

    [Fact]
    public void TheMedicHealsAFriendlyCardOnTheTurnItIsPlayedUpToItsMax()
    {
        var host = Battle("Battle", new[] { (Guard, 1), (Medic, 1) }, new[] { (Soldier, 9) });
        Play(host, 0, "Guard");
        Turn(host);
        Play(host, 1, "Soldier");
        Turn(host);
        Turn(host);
        // Two switches hand the turn back to player 2, whose Soldier takes the Guard from 6 to 4.
        Attack(host, "b2.0", "b1.0");
        var hp = new[] { Hp(host, 0, 0), 0, 0 };
        Turn(host);
        Play(host, 0, "Medic");
        Attack(host, "b1.1", "b1.0");
        hp[1] = Hp(host, 0, 0);
        Turn(host);
        Turn(host);
        // The next turn's heal is capped, leaving the Guard at its maximum of 6.
        Attack(host, "b1.1", "b1.0");
        hp[2] = Hp(host, 0, 0);
        Assert.Equal(new[] { 6 - 2, 6, 6 }, hp);
    }

    [Fact]
    public void ADeeperCardShieldsTheShallowerOnesAndTheHeroUntilItFalls()
    {
        var host = Battle("Battle", new[] { (Sniper, 9) }, new[] { (Soldier, 1), (Guard, 1) });
        Play(host, 0, "Sniper");
        Turn(host);
        host.players[1].mana = 9;
        Play(host, 1, "Soldier");
        // The Guard fills slot 1, deeper than the Soldier in slot 0.
        Play(host, 1, "Guard");
        Turn(host);
        // The sniper stays selected while its targets are refused.
        Attack(host, "b1.0", "b2.0");
        host.Run("click hero2");
        host.Run("wait 3");
        // Neither the Soldier nor the hero lost HP, so both targets were refused while the Guard
        // stands.
        Assert.Equal(new[] { 2, 50 }, new[] { Hp(host, 1, 0), host.players[1].playerhp });
        // The still-selected Sniper may hit the Guard directly.
        host.Run("click b2.1");
        host.Run("wait 3");
        Turn(host);
        Turn(host);
        Attack(host, "b1.0", "b2.1");
        // The Guard's 6 HP fall to two Sniper hits of 4, leaving one card (index 0) and the
        // Soldier still at 2.
        Assert.Equal(new[] { 0, 2 }, new[] { host.boards[1].count, Hp(host, 1, 0) });
        Turn(host);
        Turn(host);
        Attack(host, "b1.0", "hero2");
        Assert.Equal(50 - 4, host.players[1].playerhp);
    }

    [Fact]
    public void EndingATurnByButtonOrTimerGivesTheOtherPlayerManaACardAndTheCamera()
    {
        var host = Battle("Battle", null);
        // Player 2 gets 3 mana and draws to 6 cards from its dealt 5.
        Assert.StartsWith("[Battle] Player 2's turn | camera P2 | UI: Player 2, Mana 3", Turn(host));
        Assert.Equal(6, host.players[1].inHand.Count);
        // Fifty seconds runs out player 2's turn, giving player 1 4 mana and a fifth card.
        Assert.StartsWith("[Battle] Player 1's turn | camera P1 | UI: Player 1, Mana 4", host.Run("wait 50"));
        Assert.Equal(5, host.players[0].inHand.Count);
        foreach (var turn in Enumerable.Range(0, 14)) Turn(host);
        // Seven more player-1 turns would reach 11 mana and 12 cards, so the expected 10 and 7 are
        // the caps.
        Assert.Equal(new[] { 10, 7 }, new[] { host.players[0].mana, host.players[0].inHand.Count });
    }

    [Fact]
    public void TheBotPlaysWhatItCanPayForAndAttacksWithItsActions()
    {
        var host = Battle("SinglePlayer", null);
        var bot = host.players[1];
        // The bot's turn leaves the camera and UI on player 1.
        Assert.StartsWith("[SinglePlayer] Player 2's turn | camera P1 | UI: Player 1", Turn(host));
        bot.mana = 99;
        host.Run("wait 10");
        // With mana to spare the bot plays all five dealt cards.
        Assert.Equal(new[] { 0, 5 }, new[] { bot.inHand.Count, host.boards[1].count + 1 });
        Turn(host);
        Turn(host);
        host.Run("wait 10");
        // On its next turn every bot card spends its actions, and the human hero loses HP.
        Assert.All(host.boards[1].cards.Take(host.boards[1].count + 1), c => Assert.Equal(0, c.GetComponent<Card>().actions));
        Assert.True(host.players[0].playerhp < 50);
    }

    [Fact]
    public void AHeroAtZeroEndsTheGameAndWritesTheReward()
    {
        // A working folder without the reward's folder.
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        foreach (var (loser, winner, reward) in new[] { (1, "Player 1", -100), (0, "Player 2", 100) })
        {
            var host = Facing(Soldier, Soldier);
            // The Soldier's 2 damage takes the hero from 2 to 0.
            host.players[loser].playerhp = 2;
            // When player 1 is to lose, the turn passes first so player 2's Soldier attacks.
            if (loser == 0) Turn(host);
            Attack(host, $"b{2 - loser}.0", $"hero{loser + 1}");
            Assert.EndsWith(winner + " Wins", host.Run("wait 50"));
            Assert.False(host.round.battling);
            // The reward file reads -100 when player 1 wins and 100 when player 2 wins.
            Assert.Equal(reward.ToString(), File.ReadAllText("C:/Users/DevUser/Card_DQN/reward.txt").Trim());
            Assert.StartsWith("[StartMenu]", host.Run("press EndGame"));
        }
    }
}

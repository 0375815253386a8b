using Gaia.Engine;
using System.Collections;

namespace Terminal
{
    /// <summary>
    /// First level using the warehouse command set; its level file sets no one-trip limit, so
    /// several trips can be off at once.
    /// </summary>
    public class Ware5Security : Level
    {
        public Ware5Security() : base("ware5_security") { }

        public override IEnumerator RunLevel()
        {
            AddWareCommands();
            Input.Disable();

            var player = Find<Player>();

            player.WaitForCue = true;
            ForEach<Symbolled>(s => s.Enable(false));

            yield return RevealAllScan();

            yield return SayDelayed("we'll be able to turn $command{«OFF»} multiple $laseron1{trips} now");

            yield return SayDelayed("but be careful");

            yield return SayDelayed("if $security{security} notices that a $laseron1{trip} is disabled");

            yield return SayDelayed("we're in deep trouble");

            Input.Enable();

            AutoSave();

            // Two separate quests so the agent stops and waits for a cue between legs.
            yield return player.QuestTo(12, 14);
            yield return player.QuestTo(20, 14);

            yield return 0.5f;

            Fax();
        }
    }
}

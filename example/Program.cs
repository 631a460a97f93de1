// The host's part: starts the plugin as BepInEx does, then does on this client what the game does for the
// players' actions read from standard input, one a line. README.md lists the commands.
using System;
using System.Collections.Generic;
using System.Linq;
using AwesomeRitualDaggerRework;
using UnityEngine;

namespace Example
{
    internal static class Program
    {
        /// <summary>
        /// Holds the characters by the name typed in commands; a second join with the same name
        /// replaces the entry with a newly spawned character.
        /// </summary>
        private static readonly Dictionary<string, Character> Players = new Dictionary<string, Character>();

        private static void Main()
        {
            // The plugin's component lives on this one GameObject for the whole run, and
            // destroying it after the loop lets the plugin's components take their OnDestroy.
            GameObject host = new GameObject("BepInEx_Manager");
            host.AddComponent<Plugin>();

            string line;

            // The loop ends at the end of input or at a line that trims to exactly "quit", so "
            // quit " stops it but "quit now" does not.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                // RemoveEmptyEntries makes runs of spaces count as one separator; tabs are not
                // separators, so a tab-joined line reaches Run as one word.
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);

                if (words.Length > 0)
                {
                    Run(words);
                }
            }

            UnityEngine.Object.Destroy(host);
        }

        private static void Run(string[] words)
        {
            // Verb and argument count form the key, e.g. "stab ann bob" gives "stab 2", so a known
            // verb with the wrong count falls through to the unknown-command message.
            string command = words[0] + " " + (words.Length - 1);

            if (command == "join 1")
            {
                Players[words[1]] = GameSpawner.SpawnCharacter(words[1]);
                // Only the first player to join becomes this client's character; ??= tests for a
                // null reference and ignores Unity's overloaded ==, so a destroyed local character
                // is not replaced here.
                Character.localCharacter ??= Players[words[1]];
                Console.WriteLine($"{words[1]} joined.");
                return;
            }

            if (command == "frame 0")
            {
                MonoBehaviour.PassFrame();
                return;
            }

            if (command == "show 0")
            {
                Show();
                return;
            }

            if (command != "local 1" && command != "stab 2" && command != "pull 2")
            {
                Console.WriteLine($"Unknown command: {string.Join(' ', words)}");
                return;
            }

            // Every name after the verb must be a joined player; for stab and pull both are
            // checked, and the first unknown one is reported.
            string missing = words.Skip(1).FirstOrDefault(name => !Players.ContainsKey(name));

            if (missing != null)
            {
                Console.WriteLine($"No player named {missing}.");
                return;
            }

            Character first = Players[words[1]];

            if (words[0] == "local")
            {
                Character.localCharacter = first;
                return;
            }

            Character victim = Players[words[2]];

            if (words[0] == "stab")
            {
                // The dagger is spawned for the stabber, then the feeder's half and the victim's
                // half of the feed run one after the other on this client.
                Peak.RitualDaggerFeedBehavior dagger = GameSpawner.SpawnRitualDagger(first);
                dagger.FeederAction(first, victim);
                dagger.FeedeeAction(victim, first);
                return;
            }

            // The thing to pull is the first IInteractibleConstant anywhere under the victim, the
            // victim's own GameObject included.
            IInteractibleConstant embedded = victim.GetComponentInChildren<IInteractibleConstant>();

            if (embedded == null || !embedded.IsConstantlyInteractable(first))
            {
                Console.WriteLine($"{words[1]} has nothing to pull out of {words[2]}.");
                return;
            }

            // The hold time is only printed; the cast is finished at once, without waiting it out.
            Console.WriteLine($"{words[1]}: {embedded.GetInteractionText()}, holding {embedded.GetInteractTime(first)} s");
            embedded.Interact_CastFinished(first);
        }

        private static void Show()
        {
            foreach (KeyValuePair<string, Character> player in Players)
            {
                Character character = player.Value;
                CharacterAfflictions afflictions = character.refs.afflictions;
                IInteractibleConstant embedded = character.GetComponentInChildren<IInteractibleConstant>();

                string statuses = string.Join(
                    ", ",
                    Enum.GetValues<CharacterAfflictions.STATUSTYPE>()
                        .Where(status => afflictions.GetCurrentStatus(status) > 0f)
                        .Select(status => $"{status} {afflictions.GetCurrentStatus(status):0.##}"));

                Console.WriteLine(
                    $"{player.Key}{(character.IsLocal ? " (this client)" : "")}: {(character.data.dead ? "dead" : "alive")}"
                    + $" | statuses: {statuses}"
                    + $" | extra stamina: {character.data.extraStamina:0.##}"
                    + $" | afflictions: {string.Join(", ", afflictions.afflictionList.Select(affliction => affliction.GetType().Name))}"
                    + $" | back: {(embedded == null ? "" : embedded.GetInteractionText())}");
            }
        }
    }
}

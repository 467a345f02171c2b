using System;
using System.Collections.Generic;
using System.Linq;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Domain
{
    /// <summary>
    /// Scaleway's volume type words, and the round trip between a set of volume handles
    /// and the one string hostpanel stores for it.
    /// </summary>
    public static class ScalewayVolumes
    {
        /// <summary>
        /// Format does not check identifiers. An identifier holding either separator would split
        /// wrongly, and Parse would then drop it.
        /// </summary>
        private const char EntrySeparator = ';';

        private const char KindSeparator = ':';

        // The letter that marks a volume held by the instance endpoint.
        private const string InstanceLetter = "i";

        // The letter that marks a volume held by the block endpoint.
        private const string BlockLetter = "b";

        /// <summary>
        /// The type word for a local SSD volume, held by the instance endpoint.
        /// </summary>
        public const string LocalSsd = "l_ssd";

        /// <summary>
        /// The type word for a scratch volume, held by the instance endpoint.
        /// </summary>
        public const string Scratch = "scratch";

        /// <summary>
        /// The type word for a block SSD volume, held by the instance endpoint.
        /// </summary>
        public const string BlockSsd = "b_ssd";

        /// <summary>
        /// The type word for a volume held by the block endpoint.
        /// </summary>
        public const string SbsVolume = "sbs_volume";

        /// <param name="word">a volume type word, as the API typed it.</param>
        /// <returns>The endpoint that holds a volume of that type, or null when the word was not one this code was written against, which the caller reads as unsupported rather than guessed.</returns>
        public static ScalewayVolumeKind? KindOf(string word) =>
            word switch
            {
                LocalSsd or Scratch or BlockSsd =>
                    ScalewayVolumeKind.Instance,
                SbsVolume => ScalewayVolumeKind.Block,
                _ => null
            };

        /// <summary>
        /// Joins volumes into one string, the handle hostpanel stores.
        /// </summary>
        /// <param name="volumes">The volumes to join.</param>
        /// <returns>One string of letter, colon, identifier pairs, semicolon-separated.</returns>
        public static string Format(IEnumerable<ScalewayVolume> volumes) =>
            string.Join(
                EntrySeparator,
                volumes.Select(volume => LetterOf(volume.Kind) + KindSeparator + volume.Id)
            );

        /// <summary>
        /// Reads a stored handle back to the volume set.
        /// </summary>
        /// <param name="text">
        /// The stored handle.
        /// </param>
        /// <returns>The well-formed entries it names; anything else in it is skipped.</returns>
        public static IReadOnlyList<ScalewayVolume> Parse(string text)
        {
            // Format of no volumes returns an empty string, so this case completes the round trip
            // to an empty list. A null value is also read as no volumes.
            if (string.IsNullOrEmpty(text))
            {
                return [];
            }

            var volumes = new List<ScalewayVolume>();
            // An input like "i:<id>;b:<id>" splits into two entries. A trailing separator leaves
            // an empty entry, which the check below skips.
            foreach (var entry in text.Split(EntrySeparator))
            {
                var parts = entry.Split(KindSeparator);
                // A bad entry is skipped rather than thrown on, so one damaged entry does not lose
                // the others.
                if (parts.Length != 2 || !ScalewayIds.IsValid(parts[1]))
                {
                    continue;
                }

                // The letter compare is ordinal and case-sensitive, so "I" is not read as "i". Any
                // letter other than the two known ones is skipped without notice.
                if (parts[0] == InstanceLetter)
                {
                    volumes.Add(new ScalewayVolume(parts[1], ScalewayVolumeKind.Instance));
                }
                else if (parts[0] == BlockLetter)
                {
                    volumes.Add(new ScalewayVolume(parts[1], ScalewayVolumeKind.Block));
                }
            }
            return volumes;
        }

        /// <summary>
        /// This is the only place that maps a kind to a letter. Any new kind needs a new letter
        /// here and a matching branch in Parse.
        /// </summary>
        private static string LetterOf(ScalewayVolumeKind kind) =>
            kind switch
            {
                ScalewayVolumeKind.Instance => InstanceLetter,
                ScalewayVolumeKind.Block => BlockLetter,

                // The enum is a closed set, but the switch does not know that.
                _ => throw new InvalidOperationException("The volume kind is a value this code does not handle.")
            };
    }
}

/*
 * Supplies the shouter bank keys as the names of the CommonShouterKeys enum, returned in a new
 * list on each call.
 */
using System.Collections.Generic;

using UnityEngine;

using TaldaRio;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class CommonBankDefinition : ShouterBankDefinition
    {
        public CommonBankDefinition()
        {

        }

        public override List<string> GetKeys()
        {
            var keys = new List<string>();

            keys.AddRange(typeof(CommonShouterKeys).EnumNames());

            return keys;
        }
    }
}

/*
 * Fills a ranking panel from a server array of player entries. Entries 0 to 2 use the
 * WidgetRankingUserTop prefab, and entries 3 to 10 use WidgetRankingUser. Each is placed under the
 * child "VirtualPlayerPos" plus its 1-based rank and then initialised through its
 * WidgetRankingUser component. The loop stops at the twelfth entry.
 */
using UnityEngine;
using Extensions = TaldaRio.Extensions;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using Utils = TaldaRio.Utils;

namespace TaldaRio
{
    public class WidgetRankingContent : Node
    {
        public GameObject WidgetRankingUserTop;
        public GameObject WidgetRankingUser;

        public void Init(ISFSArray rankingPlayers, int _defaultZ)
        {
            // defaultZ is stored before any rows are created and is also passed to each row's
            // Init.
            defaultZ = _defaultZ;
            
            for (var i = 0; i < rankingPlayers.Count; i++)
            {
                var playerUserNode = GetChildGameObject("VirtualPlayerPos" + (i + 1));
                GameObject member;

                // For example, i = 0 goes under "VirtualPlayerPos1" with the top prefab as rank 1,
                // while i = 10 goes under "VirtualPlayerPos11" with the regular prefab as rank 11.
                if (i < 3)
                {
                    member = InstantiateObject(WidgetRankingUserTop, playerUserNode.transform);
                }
                else if (i < 11)
                {
                    member = InstantiateObject(WidgetRankingUser, playerUserNode.transform);
                }
                else
                {
                    break;
                }
             
                // Each entry is itself an array: index 0 is the user id, 1 the nickname, 4 the
                // level and 3 the week points, with missing numbers defaulting to 0.
                var sfsUser = rankingPlayers.GetSFSArray(i);
                member.GetComponent<WidgetRankingUser>().Init(sfsUser.GetLong(0, 0L), i + 1, sfsUser.GetUtfString(1), sfsUser.GetInt(4, 0), sfsUser.GetInt(3, 0),defaultZ);
            }
        }
    }
}

/*
 * Contract the admin menu uses to drive a spawned category page.
 */
using UnityEngine;

namespace TaldaRio
{
    public interface IAdminMenuCategory
    {
        void OnOpen();

        void OnClose();

        GameObject GetGameObject();
    }

}

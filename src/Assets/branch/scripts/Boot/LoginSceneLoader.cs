/*
 * The login entry scene, which adds nothing to what EntryScene already does.
 */
using UnityEngine;
using TaldaRio;

namespace TaldaRio
{
    public class LoginSceneLoader : EntryScene
    {      
    }
}

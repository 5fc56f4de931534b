/*
 * Adds only an inspector Loop flag to RemoteSprite and is marked obsolete, so every use raises a
 * warning.
 */
using UnityEngine;
using System;
namespace TaldaRio.UI
{
  [System.Obsolete("[Experimental] RemoteVideo is still WIP. Use at your own risk!")]
  public class RemoteVideo : RemoteSprite
  {
    [Header("Video Settings")]
    public bool Loop;
  }
}

/*
 * Declares a parameterless callback type that signals an ad provider is ready.
 */
using UnityEngine;


namespace TaldaRio
{
    public delegate void OnAdProviderReadyDelegate();
}

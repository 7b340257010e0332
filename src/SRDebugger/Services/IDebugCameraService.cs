/*
 * Exposes one read-only Unity Camera through a service interface.
 */
using SRF.Service;
using UnityEngine;

namespace SRDebugger.Services
{
    public interface IDebugCameraService
    {
        Camera Camera { get; }

    }
}

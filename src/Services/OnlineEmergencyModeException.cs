/*
 * Thrown when a checked code's catalogue type is OnlineEmergency.
 */
namespace App.Services;

public class OnlineEmergencyModeException : Exception
{
    public OnlineEmergencyModeException()
        : base("Аварийный режим")
    {
    }
}

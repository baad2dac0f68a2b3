/*
 * Enumerates four named code kinds with default values zero through three.
 */
namespace App.Services.PredefinedItemCodes;

public enum PredefinedItemCodeType
{
    
    Online,
    OnlineEmergency,
    PiotUnavailable,
    Timeout

}

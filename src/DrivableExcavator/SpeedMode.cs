namespace DrivableExcavator;

/// <summary>[General] SpeedMode: how fast the excavator drives.</summary>
public enum SpeedMode
{
    // RealisticSpeedFactor of the golf cart's top speed
    Realistic,
    // the golf cart's own top speed
    Fun,
}

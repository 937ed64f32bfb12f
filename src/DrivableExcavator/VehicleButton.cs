namespace DrivableExcavator;

/// <summary>[Controls] TurretBoomButton and ArmBucketButton: a vehicle button of the game.</summary>
public enum VehicleButton
{
    HandBrake,
    Boost,
}

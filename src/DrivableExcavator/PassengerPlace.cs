namespace DrivableExcavator;

/// <summary>
/// [Seat] Passenger1..3: where a passenger sits. The value is the index of the spot in
/// Fittings.Seats, so the order must stay: BesideBoom is spot 0, Rear spot 4.
/// </summary>
public enum PassengerPlace
{
    BesideBoom,
    CabRoof,
    LeftSide,
    RightSide,
    Rear,
}

/*
 * Picks which collision work a machine needs and counts its cost: For builds the set from whether
 * it is driven here, moving and pose-changed, and Cost turns that set and the piece, box and
 * trigger counts into filter passes, state writes and pose writes.
 */
namespace DrivableExcavator.Logic
{
    public readonly struct CollisionSet
    {
        public readonly bool Shape;
        public readonly bool Contacts;
        public readonly bool PoseWrites;

        public CollisionSet(bool shape, bool contacts, bool poseWrites)
        {
            Shape = shape;
            Contacts = contacts;
            PoseWrites = poseWrites;
        }
    }

    public static class CollisionPlan
    {
        // The shape set while driven here, contacts while driven or moving, pose writes when the
        // pose changed.
        public static CollisionSet For(bool drivenHere, bool moving, bool poseChanged)
        {
            return new CollisionSet(drivenHere, drivenHere | moving, poseChanged);
        }

        public static (int FilterPasses, int StateWrites, int PoseWrites) Cost(CollisionSet s, int pieces, int movingPieces, int boxes, int movingBoxes, int nearTriggers, int contactTriggers)
        {
            int scans = s.Shape ? pieces : boxes;
            int trigs = (s.Shape ? nearTriggers : 0) + (s.Contacts ? contactTriggers : 0);
            // Example: with shape and pose writes set, 3 moving pieces and 2 near triggers give 5
            // pose writes; without the shape set, only movingBoxes count.
            int posed = s.PoseWrites ? (s.Shape ? movingPieces + nearTriggers : movingBoxes) : 0;
            return (scans, trigs, posed);
        }
    }
}

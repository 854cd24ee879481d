/*
 * Formats the base coordinates for logging, each shifted by a fixed offset.
 */
using UnityEngine;
public partial class Segment {
    public override string ToString() {
        return "Segment [" + (baseX - 4611686017890516992L) + "][" + (baseY - 4611686017890516992L) + "][" + (baseZ - 4611686017890516992L) + "]";
    }
}

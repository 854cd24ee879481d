public partial class Segment {
    /// <summary>
    /// Every segment counts as eligible for saving; no condition is checked.
    /// </summary>
    public bool IsEligibleForSave() {
        return true;
    }
}

/// <summary>
/// Receives one update carrying the sender, frame delta, progress and an extra pocket object.
/// </summary>
public interface IActionAdapterListener
{
    void Update(object sender, float deltaTime, float progress, object pocket);
}

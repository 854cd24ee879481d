/// <summary>
/// Two image file formats: TGA and JPG.
/// </summary>
public enum IMGFormat
{
    Tga,
    Jpg,
}

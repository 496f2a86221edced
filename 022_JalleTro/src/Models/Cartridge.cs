namespace JalleTro.Models;


/// <summary>
/// The one-letter names are kept as they stand; every value is stored as a string.
/// </summary>
public class Cartridge
{


    /// <summary>
    /// Gets or sets the product number of the cartridge
    /// </summary>
    public string N { get; set; }

    /// <summary>
    /// Gets or sets the ink level of the cartridge
    /// </summary>
    public string S { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the cartridge is hp approved
    /// </summary>
    public string L { get; set; }

}

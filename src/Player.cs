/*
 * Serializable player profile saved in the players JSON file; the constructor sets every string to
 * empty, BirthDate to DateTime.MinValue and numbers to zero.
 */
using System;

[Serializable]
public class Player
{
    public string Name;
    public string Email;
    public string Sex;
    public DateTime BirthDate;
    public int Weight;
    public string FitnessLevel;
    public int FTP;
    public string AuthToken;

    public Player()
    {
        Name = string.Empty;
        Email = string.Empty;
        Sex = string.Empty;
        BirthDate = DateTime.MinValue;
        Weight = 0;
        FitnessLevel = string.Empty;
        FTP = 0;
        AuthToken = string.Empty;
    }

}

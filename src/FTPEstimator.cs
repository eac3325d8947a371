/*
 * Estimates a rider's FTP in watts: EstimateFTP takes a watts-per-kilogram base from the fitness
 * level and sex, scales it by an age band that CalculerAge computes, then multiplies by body
 * weight and rounds to the nearest integer.
 */
using System;
using UnityEngine;

public class FTPEstimator
{
    /// <summary>
    /// Returns whole years between the birth date and today.
    /// </summary>
    private int CalculerAge(DateTime dateNaissance)
    {
        DateTime dateAujourdhui = DateTime.Today;
        int age = dateAujourdhui.Year - dateNaissance.Year;

        // Si l'anniversaire n'a pas encore eu lieu cette année, on soustrait 1 à l'âge
        if (dateNaissance.Date > dateAujourdhui.AddYears(-age))
        {
            age--;
        }

        return age;
    }


    public int EstimateFTP(int poids, DateTime dateNaissance, string sexe, string fitnessLevel)
    {
        float wattsParKg = 0;

        // Coefficient de base selon le sexe et niveau
        switch (fitnessLevel)
        {
            case "Novice":
                // Only the exact string "Homme" gets the first value; any other sex, empty
                // included, takes the second.
                wattsParKg = sexe == "Homme" ? 2.0f : 1.8f;
                break;

            case "Debutant":
                wattsParKg = sexe == "Homme" ? 2.5f : 2.3f;
                break;

            case "Intermédiaire":
                wattsParKg = sexe == "Homme" ? 3.0f : 2.7f;
                break;

            case "Avancé":
                wattsParKg = sexe == "Homme" ? 4.0f : 3.7f;
                break;

            case "Pro":
                wattsParKg = sexe == "Homme" ? 5.5f : 5.0f;
                break;

            // An unknown level gets 2.0 for either sex.
            default:
                wattsParKg = 2.0f;
                break;
        }

        // Ajustement selon l'âge
        int age = CalculerAge(dateNaissance);

        // The bands are under 25 +15%, 25–29 +10%, 30–50 unchanged, 51–65 −10% and over 65 −15%,
        // so the over-65 test must come first. Example: 75 kg, "Intermédiaire", "Homme", 22 years
        // gives 3.0 × 1.15 × 75 ≈ 258.75, rounded to 259.
        if (age < 25)
        {
            wattsParKg *= 1.15f; // +15%
        }
        else if (age < 30)
        {
            wattsParKg *= 1.1f; // +10%
        }
        else if (age > 65)
        {
            wattsParKg *= 0.85f; // -15%
        }
        else if (age > 50)
        {
            wattsParKg *= 0.90f; // -10%
        }

        // Calcul final
        return Mathf.RoundToInt(poids * wattsParKg);
    }
}

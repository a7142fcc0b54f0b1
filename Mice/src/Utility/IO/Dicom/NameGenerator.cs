using System;

namespace Mice.Utility.IO.Dicom
{
    /// <summary>
    /// Made-up patient names for de-identified data, in DICOM person-name form "Family^Given",
    /// e.g. "Lindqvist^Mira". Names are drawn at random, so two patients may get the same one.
    /// </summary>
    internal static class NameGenerator
    {
        private static readonly string[] familyNames =
        {
            "Anders", "Berg", "Carter", "Dahl", "Ekman", "Foster", "Garcia", "Hale", "Ito", "Jensen",
            "Keller", "Lindqvist", "Moreau", "Novak", "Olsen", "Park", "Quinn", "Rossi", "Sato", "Tanaka",
            "Ueda", "Vidal", "Walsh", "Xu", "Young", "Zeller"
        };

        private static readonly string[] givenNames =
        {
            "Alex", "Bea", "Cleo", "Dana", "Eli", "Finn", "Greta", "Hugo", "Iris", "Jonas",
            "Kim", "Lea", "Mira", "Noah", "Olga", "Paul", "Rosa", "Sam", "Tove", "Vera"
        };

        private static readonly ThreadSafeRandom random = new ThreadSafeRandom();

        public static string GetRandomName()
        {
            return familyNames[random.Next(familyNames.Length)] + "^" + givenNames[random.Next(givenNames.Length)];
        }
    }
}

/*
 * Holds the scores that Compare fills; a score whose algorithm is not selected stays 0.
 */
namespace BrimerelValvovia.RenriNorAlgorithm
{
    public class RenriNorScores
    {
        public double HighResScore { get; set; }
        public double OptDpScore { get; set; }
        public double NistScore { get; set; }
    }
}

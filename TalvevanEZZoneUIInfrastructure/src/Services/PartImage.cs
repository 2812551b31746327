/*
 * Pairs an image name with a regular expression, compiled once in the constructor, that IsMatch
 * tests part numbers against.
 */
using System.Text.RegularExpressions;

namespace Talvevan.EZZone.UI.Infrastructure.Services
{
    public class PartImage
    {
        public string ImageName { get; private set; }

        private Regex matchExpression;

        public PartImage(string imageName, string regularExpressionPattern)
        {
            ImageName = imageName;
            matchExpression = new Regex(regularExpressionPattern);
        }

        public bool IsMatch(string partNumber)
        {
            // The pattern may match anywhere in the part number unless it is anchored with ^ or $.
            return matchExpression.IsMatch(partNumber);
        }
    }
}

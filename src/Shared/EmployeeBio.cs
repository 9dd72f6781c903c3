/*
 * Holds an employee's profile fields and derives display strings: a thumbnail URL, a full name and
 * a shortened bio.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace QuadaLix
{
    public class EmployeeBio
    {
        public string? Department { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? Bio { get; set; }
        public string? Id { get; set; }
        public string? ImageUrl { get; set; }
        public string? ImageUrlThumbNail
        {
            get
            {
                // Appends a fixed query parameter to ImageUrl; a null ImageUrl yields only the
                // suffix.
                return ImageUrl + "&tn=60";
            }
        }

        public string FullName
        {
            get
            {
                return FirstName.Trim() + " " + LastName.Trim();
            }
        }

        public string TrimBio
        {
            get
            {
                // A null Bio makes this false and returns null; a 60-character bio becomes its
                // first 50 characters plus "...".
                if ( Bio?.Length > 50)
                {
                    return Bio.Substring(0, 50) + "...";
                }
                return Bio;
            }
        }
    }
}

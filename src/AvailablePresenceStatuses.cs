namespace elleFen
{
    using System.Xml.Serialization;

    /// <summary>
    /// Represents as list of the available presence statuses for a user.
    /// </summary>
    public class AvailablePresenceStatuses
    {
        /// <summary>
        /// Storage for the availability Id.
        /// </summary>
        private string id;

        /// <summary>
        /// Storage for the description.
        /// </summary>
        private string description;

        /// <summary>
        /// Storage for the colour.
        /// </summary>
        private string availabilityColour;

        /// <summary>
        /// Gets or sets the availability Id.
        /// </summary>
        public string Id
        {
            get
            {
                return this.id;
            }

            set
            {
                this.id = value;
            }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description
        {
            get
            {
                return this.description;
            }

            set
            {
                this.description = value;
            }
        }

        /// <summary>
        /// Gets or sets the colour accoicated with the availability.
        /// Expressed as a hex string.
        /// </summary>
        public string AvailabilityColour
        {
            get
            {
                return this.availabilityColour;
            }

            set
            {
                // The value is kept as given. It is expected to be a hex colour string, but
                // nothing here checks that.
                this.availabilityColour = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the AvailablePresenceStatuses class.
        /// </summary>
        public AvailablePresenceStatuses()
        {
        }

        /// <summary>
        /// Converty property to string.
        /// </summary>
        public string ConvertToString()
        {
            // Fields are written as id, colour, description, the same order as the three-argument
            // constructor. For example ("3500", "#FF00FF00", "Available") gives
            // "3500,#FF00FF00,Available". A null field becomes an empty slot, so it still yields
            // two commas.
            return string.Format("{0},{1},{2}", this.id, this.availabilityColour, this.description);
        }

        /// <summary>
        /// Initializes a new instance of the AvailablePresenceStatuses class with given parameters.
        /// </summary>
        /// <param name="Id">Availability Id with the Unified Communications server.</param>
        /// <param name="Colour">The colour associated with the availability.</param>
        /// <param name="Description">The detailed description for the availability.</param>
        public AvailablePresenceStatuses(string Id, string Colour, string Description)
        {
            // The parameter order Id, Colour, Description matches the order ConvertToString
            // writes. The values are stored as given, with no format check on the colour.
            this.id = Id;
            this.availabilityColour = Colour;
            this.description = Description;
        }
    }
}

namespace Clients.NGenius.Models
{
    public class NGeniusConfiguration
    {
        public bool Debug { get; set; }
        /// <summary>The terminal's address, for example http://terminal:8080/</summary>
        public string Address { get; set; }
    }
}

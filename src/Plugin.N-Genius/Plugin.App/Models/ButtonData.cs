/*
 * Describes one button: its ButtonType, its content and an IsClean flag.
 */
using Plugin.App.Enums;

namespace Plugin.App.Models
{
    public class ButtonData
    {
        public ButtonType Type { get; set; }
        public string Content { get; set; }
        public bool IsClean { get; set; }
    }
}

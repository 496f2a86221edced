namespace JalleTro.Utils
{
    /// <summary>The user's choices in the reminder; App records each as tracking code 30 + its value.</summary>
    public enum UserOptions
    {
        LaunchUrl = 1,
        NoThanksDontRemindMe = 2
    }
}

namespace SoldaNia.Model
{
    /// <summary>
    /// An imported setting whose value is not valid, with the screen that holds it
    /// </summary>
    class URError : modelBase
    {
        public URError(URSection screen, URSetting setting)
        {
            ErrorScreen = screen;
            ErrorSetting = setting;
        }

        public URSection ErrorScreen { get; private set; }

        public URSetting ErrorSetting { get; private set; }
    }
}

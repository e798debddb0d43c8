/*
 * Enumerates disc kinds and the LCD button codes; values 1–6 mark a press of each button and 7–12
 * the matching release, in the same button order.
 */
namespace VelbeVio
{
    public enum DiscTypes
    {
        CD = 0,
        DVD = 1,
        DVD_DL = 2,
        BluRay = 3,
        BluRayDL = 4,
        Unknown = 5
    }

    public enum LCD_Button
    {
        Up_Button = 1,
        Down_Button = 2,
        Left_Button = 3,
        Right_Button = 4,
        Enter_Button = 5,
        X_Button = 6,
        Up_RELEASED = 7,
        Down_RELEASED = 8,
        Left_RELEASED = 9,
        Right_RELEASED = 10,
        Enter_RELEASED = 11,
        X_RELEASED = 12
    }
}

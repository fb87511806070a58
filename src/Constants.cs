/*
 * Holds read-only values shared across scripts: a rotation, the core level IDs and scene names,
 * such as the title scene name that the settings screen compares against.
 */
using UnityEngine;

public static class Constants {
    /// <summary>
    /// A half turn about the y axis.
    /// </summary>
    public static readonly Quaternion flippedFacing = Quaternion.Euler(0, 180, 0);
    
    /// <summary>
    /// Twenty IDs, five for each of worlds 1 to 4: numbered levels 1 to 4, then B.
    /// </summary>
    public static readonly string[] coreLevelIDs = { "1-1", "1-2", "1-3", "1-4", "1-B", "2-1", "2-2", "2-3", "2-4", "2-B", "3-1", "3-2", "3-3", "3-4", "3-B", "4-1", "4-2", "4-3", "4-4", "4-B" };

    public static readonly string scenes_Tutorial = "Intro_Tutorial";
    public static readonly string scenes_PreMechaChase = "MechaKent_ChaseStart";
    public static readonly string scenes_PostMechaChase = "MechaKent_ChaseEnd";
    public static readonly string scenes_Credits = "EndCredits";
    public static readonly string scenes_Hub = "Facility_Interior";
    public static readonly string scenes_HubExterior = "Facility_Exterior";
    public static readonly string scenes_TitleScreen = "TitleScreen";
    public static readonly string scenes_VanAnimation = "Intro_Cutscene2";
    public static readonly string scenes_HubReentry = "Facility_Interior_Mecha";
    public static readonly string scenes_SplashScreens = "SplashScreens";
    // A new slot's skin: a material name under Resources/SelmenexPalettes.
    public static readonly string selmenexSkinDefault = "Selmenex";
}

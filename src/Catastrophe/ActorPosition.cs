namespace Catastrophe
{
    /// <summary>
    /// Named places in the arena. CatPos23 to CatPos30 are the flying row; DogPosN_1 are the enemy
    /// spots.
    /// </summary>
    public enum ActorPosition
    {
        NotSet = 0,
        OffScreen,
        CatPos01,
        CatPos02,
        CatPos03,
        CatPos04,
        CatPos05,
        CatPos06,
        CatPos07,
        CatPos08,
        CatPos09,
        CatPos10,
        CatPos11,
        CatPos12,
        CatPos13,
        CatPos14,
        CatPos15,
        CatPos16,
        CatPos17,
        CatPos18,
        CatPos19,
        CatPos20,
        CatPos21,
        CatPos22,
        CatPos23,
        CatPos24,
        CatPos25,
        CatPos26,
        CatPos27,
        CatPos28,
        CatPos29,
        CatPos30,
        DogPos1_1,
        DogPos2_1,
        DogPos3_1,
        DogPos4_1,
        DogPos5_1,
        DogPos6_1,
        DogFXArea1,
        BoxPos,
    }
}

namespace LORROTEC.FendeTia.Ai.Units.Behaviours
{
    // Поведения для коробочных вариаций атакующего ИИ
    public enum SimpleBehaviourType
    {
        StraightforwardAttack,
        ProtectPosition, // IsPanic artefact
        /// <summary>
        /// Explicit values line up with same-named BehaviourType members: 0, 1, 5 and 11 to 14.
        /// </summary>
        Depredator = 11, // dangerous items
        Hunter, // hunter items
        Otello,
        AttackFromSmoke, // smoke
        HitAndCover = 5,
    }
}

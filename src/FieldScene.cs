/*
 * Builds the level screen and the board, wires their controllers to each other, and starts the
 * level. Create keeps a set order. It makes every root inactive, then assigns references: public
 * fields directly, private ones by reflection through SetSerialized. Next it activates the roots,
 * and it calls FieldController.Init last with the level data. The board is a root of its own,
 * while the booster and tutorial objects sit under the screen. Each FieldTutorialType except None
 * gets a tutorial, and its steps come from the fixed table in TutorialSteps.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Data.Seasons;
using UnityEngine;

/// <summary>
/// The "game" scene, put together in code as Unity's scene file would hold it: the level screen
/// (FieldGUIController with its FieldWindowsHelper, the task panel, the exit and booster buttons,
/// the moves text, the tutorials) and the board (FieldController with its TaskController and
/// FieldParticlesController). Each object is set up inactive, given the references the scene
/// serializes, then activated; the engine fills the other serialized fields with placeholders.
/// </summary>
public static class FieldScene
{
    /// <summary>
    /// The controllers point at each other in both directions (field and bonuses, bonuses and
    /// tutorials), so every object is created before any of these cross references is set.
    /// </summary>
    public static FieldController Create(int season, int levelNumber, SeasonLevel level)
    {
        // The level screen.
        var screen = NewInactive("LevelScreen", null);
        var windowsHelper = screen.AddComponent<FieldWindowsHelper>();
        var gui = screen.AddComponent<FieldGUIController>();
        gui.ExitButton = NewButton(screen, "ExitButton");
        gui.windowTexts = new GameObject[0];
        // One TextMesh is shared: the GUI holds it as _stepsTM and the task controller as
        // StepsText, so both refer to the same moves display.
        var stepsText = NewChild(screen, "Moves").AddComponent<TextMesh>();
        SetSerialized(gui, "_stepsTM", stepsText);
        SetSerialized(gui, "_whiteColor", Color.white);
        SetSerialized(gui, "_redColor", new Color(1f, 0f, 0f, 1f));

        // The board.
        var fieldGo = NewInactive("Field", null);
        var field = fieldGo.AddComponent<FieldController>();
        var tasks = fieldGo.AddComponent<TaskController>();
        var particles = fieldGo.AddComponent<FieldParticlesController>();
        fieldGo.AddComponent<AudioSource>();
        // Builds one SoundData per SoundType value, loaded from Resources at "Sounds/" plus the
        // value's name; a value named X loads Sounds/X. Resources.Load returns null when nothing
        // is at that path, so a missing file leaves that entry's Clip null instead of throwing.
        var sounds = new List<SoundData>();
        foreach (SoundType type in Enum.GetValues(typeof(SoundType)))
        {
            sounds.Add(new SoundData { Type = type, Clip = Resources.Load<AudioClip>("Sounds/" + type) });
        }
        field.Sounds = sounds.ToArray();
        field.MainFieldParent = NewChild(fieldGo, "MainField").transform;
        // The particles controller is given the field's MainField transform rather than one of its
        // own.
        particles.MainFieldParent = field.MainFieldParent;
        // The particle systems the effects index: four for the sand and the aquarium, six shells.
        particles.Jar1 = NewParticles(fieldGo, "Jar1", 3);
        particles.Jar2 = NewParticles(fieldGo, "Jar2", 3);
        particles.Aquarium1 = NewParticles(fieldGo, "Aquarium1", 4);
        particles.Aquarium2 = NewParticles(fieldGo, "Aquarium2", 4);
        particles.Conch = NewParticles(fieldGo, "Conch", 6);
        particles.Spread = NewParticles(fieldGo, "Spread", 4);
        tasks.StepsText = stepsText;
        field.TaskController = tasks;
        field.ParticlesController = particles;

        // The boosters.
        var bonusesGo = NewInactive("Bonuses", screen);
        var bonuses = bonusesGo.AddComponent<BonusesController>();
        bonuses.PitchforkButton = NewButton(bonusesGo, "PitchforkButton");
        bonuses.PlowButton = NewButton(bonusesGo, "PlowButton");
        bonuses.TornadoButton = NewButton(bonusesGo, "TornadoButton");
        bonuses.FieldController = field;
        field.BonusesController = bonuses;

        // The tutorials.
        var tutorialsGo = NewInactive("Tutorials", screen);
        var tutorials = tutorialsGo.AddComponent<FieldTutorialsContoller>();
        tutorials.BonusesController = bonuses;
        tutorials.Tutorials = CreateTutorials(tutorialsGo);
        tutorials.YourselfGroup = NewChild(tutorialsGo, "YourselfGroup");
        tutorials.YourselfText = NewText(tutorials.YourselfGroup, "YourselfText");
        tutorials.YourselfGroup.SetActive(false);
        // _fc is not set directly like the public fields, so it goes through reflection.
        SetSerialized(tutorials, "_fc", field);
        bonuses.TutorialsController = tutorials;
        field.TutorialsController = tutorials;

        // The windows helper's _hideOnWinWindowOpened gets an array holding exactly the board and
        // booster roots.
        SetSerialized(windowsHelper, "_hideOnWinWindowOpened", new[] { fieldGo, bonusesGo });

        // The screen is activated first, so bonuses and tutorials, its children, become active in
        // the hierarchy the moment they are switched on. The field comes last, so the other
        // controllers have run their Awake before the field runs its own.
        screen.SetActive(true);
        bonusesGo.SetActive(true);
        tutorialsGo.SetActive(true);
        fieldGo.SetActive(true);
        // Init runs only after activation, taking the level data together with its season and
        // number.
        field.Init(level, season, levelNumber);
        return field;
    }

    /// <summary>
    /// One tutorial a kind; the kinds that the shipped levels teach have their steps: the tip and the
    /// tiles to join (or a booster's cell), which the level's board holds in their colour.
    /// </summary>
    private static FieldTutorial[] CreateTutorials(GameObject parent)
    {
        var result = new List<FieldTutorial>();
        foreach (FieldTutorialType type in Enum.GetValues(typeof(FieldTutorialType)))
        {
            // None gets no object. A type with no case in TutorialSteps still gets a tutorial,
            // with an empty Steps array.
            if (type == FieldTutorialType.None)
            {
                continue;
            }
            var go = NewChild(parent, "Tutorial" + type);
            var tutorial = go.AddComponent<FieldTutorial>();
            tutorial.Type = type;
            var steps = new List<TutorialStepObject>();
            foreach (var step in TutorialSteps(type))
            {
                var root = NewChild(go, "Step");
                // Each step root starts hidden. IsBonusSelect is false on every step, including
                // the second booster step that points at a single cell.
                root.SetActive(false);
                steps.Add(new TutorialStepObject
                {
                    Root = root,
                    TextMesh = NewText(root, "Tip"),
                    Tip = step.Key,
                    HintCoords = new List<ItemCoords>(step.Value),
                    IsBonusSelect = false
                });
            }
            tutorial.Steps = steps.ToArray();
            result.Add(tutorial);
        }
        return result.ToArray();
    }

    /// <summary>
    /// Yields a tip and its cells for each step of a tutorial type; a type without a case yields
    /// nothing. For example, ThreeInLine marks (2,4), (3,4) and (4,4), three cells that differ only
    /// in the first value, and Cross adds (4,5) to those same three.
    /// </summary>
    private static IEnumerable<KeyValuePair<LangElement, ItemCoords[]>> TutorialSteps(FieldTutorialType type)
    {
        switch (type)
        {
            case FieldTutorialType.ThreeInLine:
                yield return Step(LangElement.tutorial_three_in_line, new ItemCoords(2, 4), new ItemCoords(3, 4), new ItemCoords(4, 4));
                break;
            case FieldTutorialType.FourInLine:
                yield return Step(LangElement.tutorial_four_in_line, new ItemCoords(2, 5), new ItemCoords(3, 5), new ItemCoords(4, 5), new ItemCoords(5, 5));
                break;
            case FieldTutorialType.BreakStoneBlock:
                yield return Step(LangElement.tutorial_break_stone_block, new ItemCoords(2, 4), new ItemCoords(3, 4), new ItemCoords(4, 4));
                break;
            case FieldTutorialType.Cross:
                yield return Step(LangElement.tutorial_cross, new ItemCoords(2, 4), new ItemCoords(3, 4), new ItemCoords(4, 4), new ItemCoords(4, 5));
                break;
            case FieldTutorialType.FiveInLine:
                yield return Step(LangElement.tutorial_five_in_line, new ItemCoords(1, 5), new ItemCoords(2, 5), new ItemCoords(3, 5), new ItemCoords(4, 5), new ItemCoords(5, 5));
                break;
            case FieldTutorialType.UpperLock:
                yield return Step(LangElement.tutorial_upper_lock);
                break;
            case FieldTutorialType.Mixer:
                yield return Step(LangElement.tutorial_mixer);
                break;
            // The booster tutorials have two steps: first the tip with no cells, then the same tip
            // with the single cell (3,3).
            case FieldTutorialType.BonusSingle:
                yield return Step(LangElement.tutorial_bonus_single);
                yield return Step(LangElement.tutorial_bonus_single, new ItemCoords(3, 3));
                break;
            case FieldTutorialType.Down:
                yield return Step(LangElement.tutorial_down, new ItemCoords(3, 5), new ItemCoords(3, 6), new ItemCoords(3, 7));
                break;
            case FieldTutorialType.BonusLine:
                yield return Step(LangElement.tutorial_bonus_line);
                yield return Step(LangElement.tutorial_bonus_line, new ItemCoords(3, 3));
                break;
            case FieldTutorialType.Acorn:
                yield return Step(LangElement.tutorial_acorn, new ItemCoords(3, 7), new ItemCoords(3, 6), new ItemCoords(3, 5));
                break;
            case FieldTutorialType.Crop:
                yield return Step(LangElement.tutorial_crop, new ItemCoords(2, 7), new ItemCoords(3, 7), new ItemCoords(4, 7));
                break;
            case FieldTutorialType.Сreek:
                yield return Step(LangElement.tutorial_creek, new ItemCoords(2, 2), new ItemCoords(3, 2), new ItemCoords(4, 2));
                break;
        }
    }

    /// <summary>
    /// Because of params, a step can take any number of cells; with none, coords is an empty array,
    /// not null.
    /// </summary>
    private static KeyValuePair<LangElement, ItemCoords[]> Step(LangElement tip, params ItemCoords[] coords)
    {
        return new KeyValuePair<LangElement, ItemCoords[]>(tip, coords);
    }

    /// <summary>
    /// A null parent leaves the object at the scene root.
    /// </summary>
    private static GameObject NewInactive(string name, GameObject parent)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null)
        {
            go.transform.parent = parent.transform;
        }
        return go;
    }

    private static GameObject NewChild(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    private static ParticleSystem[] NewParticles(GameObject parent, string name, int count)
    {
        var result = new ParticleSystem[count];
        for (int i = 0; i < count; i++)
        {
            // Each system is named after its index, so a count of 3 for Jar1 gives Jar1[0],
            // Jar1[1] and Jar1[2].
            result[i] = NewChild(parent, name + "[" + i + "]").AddComponent<ParticleSystem>();
        }
        return result;
    }

    private static tk2dUIItem NewButton(GameObject parent, string name)
    {
        return NewChild(parent, name).AddComponent<tk2dUIItem>();
    }

    private static TextMeshController NewText(GameObject parent, string name)
    {
        var go = NewChild(parent, name);
        var text = go.AddComponent<TextMeshController>();
        // Looks for an existing TextMesh first, since adding TextMeshController may already have
        // put one on the object, and adds one only if none is there.
        text.TextMesh = go.GetComponent<TextMesh>();
        if (text.TextMesh == null)
        {
            text.TextMesh = go.AddComponent<TextMesh>();
        }
        return text;
    }

    /// <summary>
    /// A private serialized reference, as the scene file sets it.
    /// </summary>
    private static void SetSerialized(object component, string fieldName, object value)
    {
        // Finds the field by its exact name on the component's runtime type, public or not.
        // GetField does not return private fields declared on a base class, and when the lookup
        // returns null the SetValue call throws.
        var field = component.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        field.SetValue(component, value);
    }
}

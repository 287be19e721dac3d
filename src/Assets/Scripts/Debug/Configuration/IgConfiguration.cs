/*
 * Reconciles a saved player profile with the current database, pruning ammunition, shop items,
 * unit loadouts, missions and pack progress that the database no longer has or the profile cannot
 * use. OnUpdateDatabase runs the ammunition, item and mission passes in that order over the
 * profile data and ORs their results, so the caller learns whether anything was altered and may
 * need saving. Each pass looks IDs up through the IgDatabase singleton and edits the profile
 * arrays in place or through ref.
 */
using UnityEngine;

public class IgDatabaseUpdater
{
    public static bool OnUpdateDatabase(IgPlayerProfile prf, IgPlayerProfile.Data data)
    {
        bool changed = false;
        // The pass call sits left of || so every pass runs even after an earlier one reported a
        // change; writing changed || Update... would skip later passes.
        changed = UpdateAmmunition(prf, data.main) || changed;
        changed = UpdateItems(prf, data.main) || changed;
        changed = UpdateMissions(prf, data) || changed;
        return changed;
    }

    static bool UpdateItems(IgPlayerProfile prf, IgPlayerProfile.Data.SwitchableData sdata)
    {
        bool changed = false;

        changed = sdata.RemoveUnavailableItems(prf) || changed;

        // удаляем неактуальные состояния
        if (sdata.itemsStates != null && sdata.itemsStates.Length > 0)
        {
            changed = IgUtils.ArrayRemoveIf(ref sdata.itemsStates, i =>
            {
                // Null state entries are dropped outright before any database lookup.
                if (i == null) return true;
                var db_item = IgSingletonClassic<IgDatabase>.i.FindShopItemById(i.id);
                return db_item == null || !db_item.IsAvailable(prf);
            }) || changed;
        }

        if (sdata.unitInfos != null && sdata.unitInfos.Length > 0)
        {
            for (int i = 0; i < sdata.unitInfos.Length; ++i)
            {
                var ui = sdata.unitInfos[i];
                if (ui == null || ui.desc == null || ui.desc.items == null || ui.desc.items.Length == 0) continue;
                // Unit slots are overwritten with null instead of removed, so slot positions stay
                // fixed; empty slots are never matched.
                changed = IgUtils.ArrayReplaceIf(ui.desc.items, obj =>
                {
                    if (string.IsNullOrEmpty(obj)) return false;
                    var db_item = IgSingletonClassic<IgDatabase>.i.FindShopItemById(obj);
                    return db_item == null || !db_item.IsAvailable(prf);
                }, null) || changed;
            }
        }

        return changed;
    }

    static bool UpdateAmmunition(IgPlayerProfile prf, IgPlayerProfile.Data.SwitchableData sdata)
    {
        bool changed = false;

        if (sdata.ammunition != null && sdata.ammunition.Length > 0)
        {
            // Here the array holds plain ammunition IDs, passed straight to the lookup.
            changed = IgUtils.ArrayRemoveIf(ref sdata.ammunition, i =>
            {
                var db_ammo = IgSingletonClassic<IgDatabase>.i.FindAmmunitionById(i);
                return db_ammo == null || !db_ammo.IsAvailable(prf);
            }) || changed;
        }

        // удаляем неактуальные состояния
        if (sdata.ammosStates != null && sdata.ammosStates.Length > 0)
        {
            changed = IgUtils.ArrayRemoveIf(ref sdata.ammosStates, i =>
            {
                var db_ammo = IgSingletonClassic<IgDatabase>.i.FindAmmunitionById(i.id);
                return db_ammo == null || !db_ammo.IsAvailable(prf);
            }) || changed;
        }

        if (sdata.unitInfos != null && sdata.unitInfos.Length > 0)
        {
            for (int i = 0; i < sdata.unitInfos.Length; ++i)
            {
                var ui = sdata.unitInfos[i];
                if (ui == null || ui.desc == null || ui.desc.ammunitions == null || ui.desc.ammunitions.Length == 0) continue;

                // A unit with no default ammunition in the database keeps its slots untouched.
                var default_ammunition = IgSingletonClassic<IgDatabase>.i.GetDefaultAmmunition(ui.id);
                if (default_ammunition == null) continue;

                for (int j = 0; j < ui.desc.ammunitions.Length; ++j)
                {
                    // если по слоту нет настроек амуниции, и в дефолтe настроек тоже нет, то не обращаем
                    var current_ammo_id = ui.desc.ammunitions[j];
                    // When the slot index is past the end of the defaults, an empty slot is still
                    // checked below.
                    if (string.IsNullOrEmpty(current_ammo_id) && j < default_ammunition.Length && string.IsNullOrEmpty(default_ammunition[j])) continue;

                    // A slot is reset when its ID has no source in the database, or when it
                    // differs from that slot's default and is missing or unavailable. For example,
                    // if slot 1 holds an unavailable ID with a source and the default for slot 1
                    // differs, slot 1 takes the default. A slot already equal to its default is
                    // kept even if unavailable.
                    var db_ammo = IgSingletonClassic<IgDatabase>.i.FindAmmunitionById(current_ammo_id);
                    var db_ammo_source = IgSingletonClassic<IgDatabase>.i.FindAmmunitionSource(current_ammo_id);

                    // source == null - если ГГ не может купить current_ammo_id и в БД это не предусмотрено, то его нельзя назначить
                    if (
                        db_ammo_source == null ||
                        (
                             db_ammo_source != null && j < default_ammunition.Length && current_ammo_id != default_ammunition[j] && (db_ammo == null || !db_ammo.IsAvailable(prf))))
                    {
                        // Slots beyond the default list have nothing to fall back to, so they are
                        // cleared.
                        if (j < default_ammunition.Length)
                        {
                            ui.desc.ammunitions[j] = default_ammunition[j];
                        }
                        else
                        {
                            ui.desc.ammunitions[j] = null;
                        }
                        changed = true;
                    }
                }
            }
        }

        return changed;
    }

    static bool UpdateMissions(IgPlayerProfile prf, IgPlayerProfile.Data data)
    {
        // Missions are dropped when their ID is unknown or their database entry has no pack.
        bool changed = IgUtils.ArrayRemoveIf(ref data.missions, m =>
        {
            var db_mission = IgSingletonClassic<IgDatabase>.i.GetMissionByIdentificator(m.id);
            return db_mission == null || db_mission.pack == null;
        });

        // Only unpurchased pack progress is removed; purchased packs are kept so the purchase
        // record survives.
        changed = IgUtils.ArrayRemoveIf(ref data.packsProgress, p =>
        {
            if (p.wasbuy) return false;
            var db_pack = IgSingletonClassic<IgDatabase>.i.GetMissionPackByIdentificator(p.id);
            return db_pack == null || db_pack.missions_single == null || db_pack.missions_single.Length == 0;
        }) || changed;

        // A purchased pack whose database entry is gone or has no single missions stays in the
        // list but loses its unlock flag.
        foreach (var pack in data.packsProgress)
        {
            if (!pack.wasbuy) continue;
            var db_pack = IgSingletonClassic<IgDatabase>.i.GetMissionPackByIdentificator(pack.id);
            if (db_pack == null || db_pack.missions_single == null || db_pack.missions_single.Length == 0)
            {
                if (pack.wasunlock)
                {
                    pack.wasunlock = false;
                    changed = true;
                }
            }
        }

        return changed;
    }
}

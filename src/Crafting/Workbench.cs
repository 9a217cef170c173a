/*
 * Runs a crafting table mini-game. Interact opens it, swaps to a work camera and hides the player
 * HUD. Update turns mouse input into taking pieces from bins, dragging them, dropping them into a
 * work area and clicking the assemble button or the output. Refresh matches the kinds of pieces
 * lying in the area against WorkbenchRecipes, and Assemble consumes them to spawn the result on
 * the output tray. The stock counts, the pieces list, the dragged piece and Output are shared by
 * all of these steps, and RefreshBin keeps each bin's visible objects equal to its stock count.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using IxriNo.Prototype.Clients;

namespace IxriNo.Prototype.Crafting
{
    /// <summary>
    /// Opens only through Interact, which re-checks CanInteract, so a player who is too far away or
    /// already in a modal view gets false.
    /// </summary>
    public sealed class Workbench : MonoBehaviour, IPlayerInteractable
    {
        [SerializeField] private FirstPersonController player;
        [SerializeField] private Camera workCamera;
        [SerializeField] private InteractionHighlight tableHighlight, areaHighlight;
        [SerializeField] private BoxCollider workArea;
        [SerializeField] private Transform outputTray;
        /// <summary>
        /// bins, binLabels and the first entries of models are indexed by the WorkshopItem value,
        /// so Take reads bins[(int)kind] and RefreshBin reads models[index].
        /// </summary>
        [SerializeField] private WorkbenchBin[] bins;
        /// <summary>
        /// Indexed by WorkshopItem. Assemble also instantiates results whose value is 8 or more
        /// from this array.
        /// </summary>
        [SerializeField] private GameObject[] models;
        [SerializeField] private GameObject hud, playerHud;
        [SerializeField] private TMP_Text tooltip, status, recipes;
        [SerializeField] private TMP_Text[] binLabels;
        [SerializeField] private TMP_Text areaLabel, outputLabel, assembleTableLabel;
        [SerializeField] private Button recipesToggle;
        [SerializeField] private WorkbenchAssembleButton assembleButton;
        [SerializeField] private ClientSession clientSession;
        [SerializeField] private Material outlineMaterial;
        [SerializeField] private Button close, clear;
        [SerializeField] private float materialScale = 1.35f, buttonScale = 1.6f;
        /// <summary>
        /// Only the first eight entries seed stock. Missing entries count as zero and negative
        /// entries are clamped to zero.
        /// </summary>
        [SerializeField] private int[] startingMaterials = { 4, 4, 3, 5, 2, 0, 0, 0 };

        /// <summary>
        /// The piece following the mouse. While dragged it is kinematic and is not in pieces, so it
        /// is left out of recipe matching.
        /// </summary>
        private WorkbenchPiece dragged;
        private WorkbenchBin hovered;
        /// <summary>
        /// dragOrigin is where a table piece was picked up, used when a drag is cancelled.
        /// cameraOrigin is the work camera's rest position, and the mouse sway is measured from it.
        /// </summary>
        private Vector3 dragOrigin, cameraOrigin;
        /// <summary>
        /// fromStock picks the cancel path. True means the piece came from a bin and goes back to
        /// stock. False means it goes back to dragOrigin on the table.
        /// </summary>
        private bool fromStock, playerHudWasActive;
        private PointerEventData pointer;
        public GameObject Output { get; private set; }
        public WorkshopItem OutputKind { get; private set; }
        public bool IsOpen { get; private set; }
        public bool CanAssemble { get; private set; }
        public WorkshopItem Preview { get; private set; }
        public int WorkpieceCount => pieces.Count;

        /// <summary>
        /// Fourteen slots let Stock read any kind up to 13. Only the first eight entries are ever
        /// written.
        /// </summary>
        private readonly int[] stock = new int[14];
        private readonly List<WorkbenchPiece> pieces = new();
        private readonly List<WorkshopItem> ingredients = new();
        private readonly List<RaycastResult> uiHits = new();
        private readonly RaycastHit[] hits = new RaycastHit[32];
        /// <summary>
        /// One list per stockable kind. The lists are null until Start, so RefreshBin and
        /// DisplayedStock treat them as empty before then.
        /// </summary>
        private readonly List<GameObject>[] binVisuals = new List<GameObject>[8];
        private InteractionHighlight outputHighlight;

        public InteractionHighlight Highlight => tableHighlight;
        public string InteractionHint => "E — работать за столом";
        public int Stock(WorkshopItem kind) => stock[(int)kind];
        public void AddStock(WorkshopItem kind, int amount)
        {
            if ((int)kind < 0 || (int)kind >= 8 || amount <= 0) return;
            stock[(int)kind] += amount;
            RefreshBin((int)kind);
        }
        public int DisplayedStock(WorkshopItem kind) => binVisuals[(int)kind]?.Count ?? 0;
        /// <summary>
        /// The distance is measured to the closest point of the work area bounds, so a player
        /// standing inside the bounds has distance zero.
        /// </summary>
        public bool CanInteract(FirstPersonController actor) => !IsOpen && !actor.IsInModalView
            && Vector3.Distance(actor.transform.position, workArea.bounds.ClosestPoint(actor.transform.position)) < 1.25f;
        public bool Interact(FirstPersonController actor) { if (!CanInteract(actor)) return false; Open(); return true; }

        /// <summary>
        /// Order matters: stock has to be seeded and each visuals list created before RefreshBin,
        /// which returns early on a null list.
        /// </summary>
        private void Start()
        {
            cameraOrigin = workCamera.transform.position;
            for (int i = 0; i < 8; i++)
                stock[i] = i < startingMaterials.Length ? Mathf.Max(0, startingMaterials[i]) : 0;
            for (int i = 0; i < 8; i++)
            {
                binVisuals[i] = new List<GameObject>();
                RefreshBin(i);
            }
            close.onClick.AddListener(Close);
            clear.onClick.AddListener(ReturnMaterials);
            recipesToggle.onClick.AddListener(() => recipes.transform.parent.gameObject.SetActive(!recipes.transform.parent.gameObject.activeSelf));
            recipes.transform.parent.gameObject.SetActive(false);
            hud.SetActive(false); SetHover(null); Refresh();
        }

        /// <summary>
        /// Remembers whether the player HUD was active so Close can restore it, and clears the UI
        /// selection so no button keeps focus while the bench is open.
        /// </summary>
        private void Open()
        {
            IsOpen = true;
            player.SetModalView(true);
            player.ViewCamera.enabled = false;
            workCamera.enabled = true;
            playerHudWasActive = playerHud.activeSelf;
            playerHud.SetActive(false);
            hud.SetActive(true);
            EventSystem.current?.SetSelectedGameObject(null);
            Refresh();
        }
        /// <summary>
        /// Cancels the drag first, so a dragged piece goes back to stock or to its origin before
        /// the HUD and camera switch back.
        /// </summary>
        public void Close()
        {
            CancelDrag(); SetHover(null); areaHighlight.SetHighlighted(false); assembleButton.SetHover(false);
            if (outputHighlight) outputHighlight.SetHighlighted(false);
            IsOpen = false; hud.SetActive(false); workCamera.enabled = false; player.ViewCamera.enabled = true;
            playerHud.SetActive(playerHudWasActive); player.SetModalView(false);
        }
        /// <summary>
        /// Mirrors Close with null checks, because referenced objects may already be destroyed
        /// during teardown.
        /// </summary>
        private void OnDisable()
        {
            if (!IsOpen) return;
            CancelDrag();
            IsOpen = false;
            if (workCamera) workCamera.enabled = false;
            if (player) { if (player.ViewCamera) player.ViewCamera.enabled = true; player.SetModalView(false); }
            if (playerHud) playerHud.SetActive(playerHudWasActive);
            if (hud) hud.SetActive(false);
        }
        /// <summary>
        /// A release that happens while the window is unfocused may never be seen, so the drag is
        /// cancelled instead.
        /// </summary>
        private void OnApplicationFocus(bool focus)
        {
            if (!focus && dragged) CancelDrag();
        }

        private void Update()
        {
            if (!IsOpen) return;
            // When the session ends the bench closes, but the player is put back into modal view
            // so it stays frozen.
            if (clientSession.State is ClientState.GameOver or ClientState.Complete)
            {
                Close();
                player.SetModalView(true);
                return;
            }
            if (Keyboard.current != null && player.ModalInputReady && (Keyboard.current.escapeKey.wasPressedThisFrame || Keyboard.current.eKey.wasPressedThisFrame))
            {
                Close(); return;
            }
            if (Mouse.current == null) return;

            Vector2 pos = Mouse.current.position.ReadValue();
            // Sway range. For example, orthographicSize 0.2 and aspect 1.5 give 0.61 − 0.3 = 0.31.
            // Any product above 0.565 is floored at 0.045.
            float amount = Mathf.Max(0.045f, 0.61f - workCamera.orthographicSize * workCamera.aspect);
            // Screen centre maps to 0, and the value saturates at ±1 in the outer sixth of each
            // side. A cursor at 75% of the width gives (0.25)·3 = 0.75.
            float normalized = Mathf.Clamp((pos.x / Screen.width - 0.5f) * 3f, -1f, 1f);
            Vector3 target = cameraOrigin + workCamera.transform.right * (normalized * amount);
            // Eases toward the target using unscaled time, so the sway still moves when the time
            // scale is zero.
            workCamera.transform.position = Vector3.Lerp(workCamera.transform.position, target, Time.unscaledDeltaTime * 5f);

            // Both casts run once per frame. A UI hit blocks all world clicks and hovers under HUD
            // panels.
            bool ui = OverUI(pos); bool hit = Raycast(pos, out RaycastHit h);
            if (dragged)
            {
                // A horizontal plane 0.09 above the top of the work area, so the dragged piece
                // floats above the table surface.
                Plane plane = new Plane(Vector3.up, new Vector3(0f, workArea.bounds.max.y + 0.09f, 0f));
                Ray ray = workCamera.ScreenPointToRay(pos);
                if (plane.Raycast(ray, out float enter)) PositionDragged(ray.GetPoint(enter));
                bool inside = !ui && Inside(dragged.transform.position, dragged.HalfSize);
                areaHighlight.SetHighlighted(inside);
                if (Mouse.current.leftButton.wasReleasedThisFrame)
                {
                    // Releasing over the bin of the piece's own kind returns it to stock.
                    // Otherwise a release inside the area drops it, and anywhere else cancels the
                    // drag.
                    WorkbenchBin bin = hit ? h.collider.GetComponentInParent<WorkbenchBin>() : null;
                    if (!ui && bin && bin.Kind == dragged.Kind) ReturnDragged();
                    else if (inside) Drop();
                    else CancelDrag();
                }
            }
            else
            {
                WorkbenchBin bin = !ui && hit ? h.collider.GetComponentInParent<WorkbenchBin>() : null;
                SetHover(bin);
                bool outputHover = !ui && hit && Output && h.collider.transform.IsChildOf(Output.transform);
                bool assembleHover = !ui && hit && h.collider.GetComponentInParent<WorkbenchAssembleButton>() == assembleButton;
                if (outputHighlight) outputHighlight.SetHighlighted(outputHover);
                assembleButton.SetHover(assembleHover);
                // Clicks are resolved in this order: output, assemble button, bin, then a loose
                // piece. The pieces.Contains check keeps bin visuals and other objects from being
                // picked up.
                if (Mouse.current.leftButton.wasPressedThisFrame && !ui && hit)
                {
                    if (outputHover) CollectOutput();
                    else if (assembleHover) assembleButton.TryPress();
                    else if (bin) Take(bin.Kind);
                    else
                    {
                        WorkbenchPiece piece = h.collider.GetComponentInParent<WorkbenchPiece>();
                        if (piece && pieces.Contains(piece)) PickUp(piece);
                    }
                }
            }
        }

        /// <summary>
        /// Runs after Update has moved the camera, so labels line up with the camera's current
        /// swayed position.
        /// </summary>
        private void LateUpdate()
        {
            if (!IsOpen) return;
            for (int i = 0; i < bins.Length; i++) Project(binLabels[i], bins[i].Contents.position + Vector3.right * 0.055f + Vector3.up * 0.025f);
            Project(areaLabel, new Vector3(workArea.bounds.min.x + 0.028f, workArea.bounds.max.y, workArea.bounds.center.z));
            Project(outputLabel, outputTray.position + Vector3.right * 0.065f);
            Project(assembleTableLabel, assembleButton.transform.position + Vector3.right * 0.075f);
        }

        /// <summary>
        /// Moves the label, or its parent when that parent is not a Canvas, to the pixel position
        /// of the world point.
        /// </summary>
        private void Project(TMP_Text label, Vector3 world)
        {
            Transform t = label.transform.parent.GetComponent<Canvas>() ? label.transform : label.transform.parent;
            t.position = workCamera.WorldToScreenPoint(world);
        }

        /// <summary>
        /// Reuses one PointerEventData and one hit list across frames. Only GraphicRaycaster hits
        /// count as UI, so physics raycasters registered with the EventSystem are ignored.
        /// </summary>
        private bool OverUI(Vector2 pos)
        {
            if (!EventSystem.current) return false;
            pointer ??= new PointerEventData(EventSystem.current);
            pointer.Reset(); pointer.position = pos;
            uiHits.Clear(); EventSystem.current.RaycastAll(pointer, uiHits);
            foreach (RaycastResult r in uiHits) if (r.module is GraphicRaycaster) return true;
            return false;
        }

        /// <summary>
        /// Collects up to 32 non-trigger hits within 3 units. RaycastNonAlloc results are not
        /// sorted, so the nearest hit is found by hand. Player and dragged-piece colliders are
        /// skipped so they cannot hide a bin or piece behind them.
        /// </summary>
        private bool Raycast(Vector2 pos, out RaycastHit nearest)
        {
            int count = Physics.RaycastNonAlloc(workCamera.ScreenPointToRay(pos), hits, 3f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
            nearest = default; float best = float.PositiveInfinity;
            for (int i = 0; i < count; i++)
            {
                if (hits[i].collider.transform.IsChildOf(player.transform)) continue;
                if (dragged && hits[i].collider.transform.IsChildOf(dragged.transform)) continue;
                if (hits[i].distance < best) { nearest = hits[i]; best = hits[i].distance; }
            }
            return best < float.PositiveInfinity;
        }

        /// <summary>
        /// A strict XZ test of the whole footprint. For example, an area spanning x 0 to 0.5 with
        /// half.x 0.05 needs the centre strictly between 0.062 and 0.438. An area narrower than
        /// 2·(half + 0.012) never passes.
        /// </summary>
        private bool Inside(Vector3 pos, Vector3 half)
        {
            Bounds b = workArea.bounds;
            return pos.x > b.min.x + half.x + 0.012f && pos.x < b.max.x - half.x - 0.012f
                && pos.z > b.min.z + half.z + 0.012f && pos.z < b.max.z - half.z - 0.012f;
        }

        /// <summary>
        /// Toggles bin highlights only when the hovered bin changes. Labels are shown only for that
        /// bin, and null hides every label.
        /// </summary>
        private void SetHover(WorkbenchBin bin)
        {
            if (hovered != bin)
            {
                if (hovered) hovered.SetHover(false);
                hovered = bin;
                if (hovered) hovered.SetHover(true);
            }
            for (int i = 0; i < binLabels.Length; i++)
                binLabels[i].transform.parent.gameObject.SetActive(bin && bins[i] == bin);
            tooltip.text = string.Empty;
        }

        /// <summary>
        /// Refuses while closed, while already dragging, for kinds 8 and up, for an empty bin, or
        /// when 16 pieces are already on the table. Stock drops as soon as the drag starts, and
        /// cancelling adds it back.
        /// </summary>
        public bool Take(WorkshopItem kind)
        {
            if (!IsOpen || dragged || (int)kind >= 8 || stock[(int)kind] <= 0 || pieces.Count >= 16) return false;
            stock[(int)kind]--;
            RefreshBin((int)kind);
            dragged = Spawn(kind, bins[(int)kind].Contents.position + Vector3.up * 0.06f);
            fromStock = true;
            dragged.Body.interpolation = RigidbodyInterpolation.None;
            dragged.Body.isKinematic = true;
            SetHover(null); Refresh(); return true;
        }

        /// <summary>
        /// Scales the model before Initialize measures it, so HalfSize and the added collider match
        /// the scaled size.
        /// </summary>
        private WorkbenchPiece Spawn(WorkshopItem kind, Vector3 position)
        {
            GameObject g = Instantiate(models[(int)kind], position, Quaternion.identity, transform);
            g.transform.localScale *= materialScale;
            g.name = WorkbenchRecipes.Names[(int)kind];
            var p = g.AddComponent<WorkbenchPiece>();
            p.Initialize(kind);
            return p;
        }

        /// <summary>
        /// Removes the piece from pieces so it stops counting for the recipe, zeroes its
        /// velocities, then makes it kinematic.
        /// </summary>
        private void PickUp(WorkbenchPiece piece)
        {
            dragged = piece; dragOrigin = piece.transform.position; fromStock = false;
            piece.Body.linearVelocity = Vector3.zero; piece.Body.angularVelocity = Vector3.zero;
            piece.Body.interpolation = RigidbodyInterpolation.None; piece.Body.isKinematic = true;
            pieces.Remove(piece); Refresh();
        }

        /// <summary>
        /// A non-mouse way to place the dragged piece. It sets the piece HalfSize.y + 0.06 above
        /// the surface at the given XZ. Returns false when nothing is dragged or the footprint
        /// falls outside the area.
        /// </summary>
        public bool DropAt(Vector3 position)
        {
            if (!dragged || !Inside(position, dragged.HalfSize)) return false;
            PositionDragged(new Vector3(position.x, workArea.bounds.max.y + dragged.HalfSize.y + 0.06f, position.z));
            Drop();
            return true;
        }

        /// <summary>
        /// Sets both the body and the transform so the kinematic body and the visuals agree within
        /// the same frame.
        /// </summary>
        private void PositionDragged(Vector3 position)
        {
            dragged.Body.position = position;
            dragged.transform.position = position;
        }

        /// <summary>
        /// Makes the piece dynamic with a 0.12 downward velocity so it falls and settles, then
        /// re-runs recipe matching.
        /// </summary>
        private void Drop()
        {
            Vector3 pos = dragged.transform.position;
            dragged.Body.isKinematic = false; dragged.Body.position = pos;
            dragged.Body.interpolation = RigidbodyInterpolation.Interpolate;
            dragged.Body.linearVelocity = Vector3.down * 0.12f;
            pieces.Add(dragged);
            dragged = null; areaHighlight.SetHighlighted(false); Refresh();
        }
        /// <summary>
        /// Destroys the piece and adds one to stock, and RefreshBin then spawns a new bin visual to
        /// match.
        /// </summary>
        private void ReturnDragged()
        {
            int kind = (int)dragged.Kind;
            stock[kind]++;
            Destroy(dragged.gameObject);
            dragged = null;
            RefreshBin(kind);
            areaHighlight.SetHighlighted(false);
            Refresh();
        }
        private void CancelDrag()
        {
            if (!dragged) return;
            if (fromStock) ReturnDragged();
            else { PositionDragged(dragOrigin); Drop(); }
        }
        /// <summary>
        /// Cancelling first means a dragged stock piece goes back to stock, while a dragged table
        /// piece rejoins pieces and is then refunded with the rest.
        /// </summary>
        public void ReturnMaterials()
        {
            CancelDrag();
            foreach (WorkbenchPiece p in pieces) { stock[(int)p.Kind]++; Destroy(p.gameObject); }
            pieces.Clear();
            for (int i = 0; i < 8; i++) RefreshBin(i);
            Refresh();
        }
        /// <summary>
        /// Refreshes first so CanAssemble reflects where the pieces lie now, since they may have
        /// rolled out. The pieces were already taken out of stock, so only the objects are
        /// destroyed.
        /// </summary>
        public void Assemble()
        {
            Refresh();
            if (!IsOpen || !CanAssemble) return;
            WorkshopItem result = Preview;
            foreach (WorkbenchPiece p in pieces) Destroy(p.gameObject);
            pieces.Clear();
            OutputKind = result;
            Output = Instantiate(models[(int)result], outputTray.position + Vector3.up * 0.025f, Quaternion.identity, outputTray);
            // Results below 8 use the material scale and all others use buttonScale.
            Output.transform.localScale *= (int)result < 8 ? materialScale : buttonScale;
            Output.name = WorkbenchRecipes.Names[(int)result];
            // Builds a collider from the combined renderer bounds, at least 0.065×0.025×0.065
            // world units, divided by lossyScale to get a local size (world 0.1 at scale 2 gives
            // 0.05), so the Update raycast can hit the output. The model needs at least one
            // renderer.
            Renderer[] r = Output.GetComponentsInChildren<Renderer>(); Bounds b = r[0].bounds;
            foreach (Renderer rr in r) b.Encapsulate(rr.bounds);
            BoxCollider c = Output.AddComponent<BoxCollider>();
            c.center = Output.transform.InverseTransformPoint(b.center);
            Vector3 s = Output.transform.lossyScale; Vector3 sz = Vector3.Max(b.size, new Vector3(0.065f, 0.025f, 0.065f));
            c.size = new Vector3(sz.x / s.x, sz.y / s.y, sz.z / s.z);
            outputHighlight = Output.AddComponent<InteractionHighlight>(); outputHighlight.Configure(r, outlineMaterial);
            Refresh();
        }
        /// <summary>
        /// Results below 8 return to stock. Any other result becomes a RepairItem handed to the
        /// client session, which must be able to carry it and hold nothing yet.
        /// </summary>
        public bool CollectOutput()
        {
            if (!IsOpen || !Output || dragged) return false;
            if ((int)OutputKind < 8)
            {
                stock[(int)OutputKind]++;
                RefreshBin((int)OutputKind);
                Destroy(Output);
                Output = null;
                outputHighlight = null;
                Refresh();
                return true;
            }
            if (!clientSession.CanCarry || clientSession.HeldItem)
            {
                status.text = "Сначала передайте кнопку в руке клиенту";
                return false;
            }
            RepairItem item = Output.AddComponent<RepairItem>();
            item.ConfigureCrafted(clientSession, OutputKind);
            // If Carry refuses, the added component is removed and the output stays on the tray to
            // be collected again.
            if (!clientSession.Carry(item)) { Destroy(item); return false; }
            Output = null;
            outputHighlight = null;
            Refresh();
            Close();
            return true;
        }

        /// <summary>
        /// Trims visuals from the end until their count equals stock, then spawns the missing ones.
        /// Each new object's tilt (±15° on X and Z), yaw and spot inside the bin bounds, inset by
        /// its extents plus 0.018, come from a seed of bin and slot (bin 0, slot 0 gives 37), so a
        /// refilled slot gets the same placement. The delay passed to Drop grows by 0.085 for each
        /// object added in this call.
        /// </summary>
        private void RefreshBin(int index)
        {
            if (index >= 8 || binVisuals[index] == null) return;
            List<GameObject> visuals = binVisuals[index];
            while (visuals.Count > stock[index])
            {
                int last = visuals.Count - 1; Destroy(visuals[last]); visuals.RemoveAt(last);
            }
            Bounds area = bins[index].GetComponent<Renderer>().bounds;
            int existing = visuals.Count;
            for (int i = existing; i < stock[index]; i++)
            {
                var random = new System.Random(index * 7919 + i * 104729 + 37);
                GameObject piece = Instantiate(models[index], bins[index].Contents.position, Quaternion.identity, transform);
                piece.transform.localScale *= materialScale;
                piece.transform.rotation = Quaternion.Euler((float)random.NextDouble() * 30f - 15f,
                    (float)random.NextDouble() * 360f, (float)random.NextDouble() * 30f - 15f);
                Bounds bounds = VisualBounds(piece);
                float usableX = Mathf.Max(0f, area.extents.x - bounds.extents.x - 0.018f);
                float usableZ = Mathf.Max(0f, area.extents.z - bounds.extents.z - 0.018f);
                Vector3 target = new Vector3(
                    area.center.x + ((float)random.NextDouble() * 2f - 1f) * usableX,
                    area.max.y + 0.09f + bounds.extents.y,
                    area.center.z + ((float)random.NextDouble() * 2f - 1f) * usableZ);
                // Offsets the pivot so that the centre of the visual bounds, not the pivot, lands
                // on the target.
                Vector3 destination = piece.transform.position + target - bounds.center;
                piece.AddComponent<BinStockItem>().Drop(destination, (i - existing) * 0.085f);
                visuals.Add(piece);
            }
            binLabels[index].text = WorkbenchRecipes.Names[index] + "  " + stock[index];
        }

        /// <summary>
        /// Expects at least one renderer, since it starts from the first one.
        /// </summary>
        private static Bounds VisualBounds(GameObject obj)
        {
            Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
            Bounds bounds = renderers[0].bounds;
            for (int i = 1; i < renderers.Length; i++) bounds.Encapsulate(renderers[i].bounds);
            return bounds;
        }

        /// <summary>
        /// A recipe matches only when nothing is dragged, no output waits on the tray, and every
        /// piece's pivot lies inside the area's XZ bounds. Unlike Inside, this check is inclusive
        /// and has no half-size margin. When matching is skipped, Preview stays Plastic, so it
        /// means something only when CanAssemble is true.
        /// </summary>
        private void Refresh()
        {
            ingredients.Clear(); bool inside = true; Bounds b = workArea.bounds;
            foreach (WorkbenchPiece p in pieces) { ingredients.Add(p.Kind); Vector3 pos = p.transform.position; inside &= pos.x >= b.min.x && pos.x <= b.max.x && pos.z >= b.min.z && pos.z <= b.max.z; }
            WorkshopItem preview = WorkshopItem.Plastic;
            CanAssemble = dragged == null && !Output && inside && WorkbenchRecipes.Match(ingredients, out preview);
            Preview = preview;
            if (assembleButton) assembleButton.SetReady(CanAssemble);
            status.text = Output ? (int)OutputKind < 8 ? "Нажмите на результат справа — убрать в контейнер" : "Нажмите на кнопку справа — взять в руку"
                : pieces.Count == 0 ? "Перетащите материалы в рабочую зону" : CanAssemble ? "Все материалы подходят" : "Набор не соответствует рецепту";
            outputLabel.text = Output ? WorkbenchRecipes.Names[(int)OutputKind] : string.Empty;
            outputLabel.transform.parent.gameObject.SetActive(Output);
        }
    }

    /// <summary>
    /// Holds the kind a bin stocks and the point where its visuals are placed, and forwards hover
    /// to its highlight.
    /// </summary>
    public sealed class WorkbenchBin : MonoBehaviour
    {
        [SerializeField] private WorkshopItem kind;
        [SerializeField] private InteractionHighlight highlight;
        [SerializeField] private Transform contents;
        public WorkshopItem Kind => kind;
        public Transform Contents => contents;
        public void SetHover(bool value) => highlight.SetHighlighted(value);
    }

    /// <summary>
    /// Initialize records HalfSize as world extents of all renderers and adds a box collider only
    /// when the model has none. The tiny contact offset lets pieces rest closely together, while
    /// the light mass, continuous detection and damping make them settle quickly.
    /// </summary>
    public sealed class WorkbenchPiece : MonoBehaviour
    {
        public WorkshopItem Kind { get; private set; }
        public Rigidbody Body { get; private set; }
        public Vector3 HalfSize { get; private set; }
        public void Initialize(WorkshopItem kind)
        {
            Kind = kind;
            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            Bounds b = renderers[0].bounds;
            foreach (Renderer r in renderers) b.Encapsulate(r.bounds);
            HalfSize = b.extents;
            if (GetComponentsInChildren<Collider>().Length == 0)
            {
                BoxCollider c = gameObject.AddComponent<BoxCollider>();
                c.center = transform.InverseTransformPoint(b.center);
                Vector3 s = transform.lossyScale;
                c.size = new Vector3(b.size.x / s.x, b.size.y / s.y, b.size.z / s.z);
            }
            foreach (Collider c in GetComponentsInChildren<Collider>()) c.contactOffset = 0.001f;
            Body = gameObject.AddComponent<Rigidbody>();
            Body.mass = 0.07f; Body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            Body.interpolation = RigidbodyInterpolation.Interpolate;
            Body.linearDamping = 1.8f; Body.angularDamping = 3f;
        }
    }

    /// <summary>
    /// A physical button with a 0.3-second press animation that also acts as a cooldown. elapsed
    /// starting at 1 means idle, and the highlight is suppressed while the animation runs.
    /// </summary>
    public sealed class WorkbenchAssembleButton : MonoBehaviour
    {
        [SerializeField] private Workbench workbench;
        [SerializeField] private Transform movingPart;
        [SerializeField] private Renderer cap;
        [SerializeField] private InteractionHighlight highlight;
        [SerializeField] private Material readyMaterial, blockedMaterial;
        private Vector3 rest;
        private bool hovered;
        private bool ready;
        private float elapsed = 1f;
        private void Awake() { rest = movingPart.localPosition; }
        /// <summary>
        /// Turns the highlight off before swapping the cap material, then turns it back on only if
        /// the button is hovered and idle.
        /// </summary>
        public void SetReady(bool value)
        {
            highlight.SetHighlighted(false);
            ready = value;
            cap.sharedMaterial = ready ? readyMaterial : blockedMaterial;
            highlight.SetHighlighted(hovered && elapsed >= 0.3f);
        }
        public void SetHover(bool value)
        {
            hovered = value;
            highlight.SetHighlighted(value && elapsed >= 0.3f);
        }
        public bool TryPress()
        {
            // Requires its own ready flag plus a live check of the bench, so a stale ready state
            // cannot assemble.
            if (!ready || !workbench.IsOpen || !workbench.CanAssemble || elapsed < 0.3f) return false;
            elapsed = 0f; highlight.SetHighlighted(false);
            workbench.Assemble(); return true;
        }
        private void Update()
        {
            if (elapsed >= 0.3f) return;
            elapsed = Mathf.Min(0.3f, elapsed + Time.deltaTime);
            // Moves down over the first 0.09 s and back up over the remaining 0.21 s, to a depth
            // of 0.008. At 0.045 s SmoothStep gives 0.5, so the part sits 0.004 down.
            float travel = elapsed < 0.09f ? Mathf.SmoothStep(0f, 1f, elapsed / 0.09f)
                : 1f - Mathf.SmoothStep(0f, 1f, (elapsed - 0.09f) / 0.21f);
            movingPart.localPosition = rest + Vector3.down * (0.008f * travel);
            if (elapsed >= 0.3f) highlight.SetHighlighted(hovered);
        }
        /// <summary>
        /// Snaps the part back to rest and marks the button idle, so disabling it mid-press leaves
        /// no offset or blocked state.
        /// </summary>
        private void OnDisable()
        {
            if (movingPart) movingPart.localPosition = rest;
            elapsed = 1f; SetHover(false);
        }
    }
}

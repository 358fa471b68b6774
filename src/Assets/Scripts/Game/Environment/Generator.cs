/*
 * Builds the track's obstacle layout one row at a time, keeping a short history of rows in
 * lastRows. Each BarriersGenerate call first runs prepare, which shifts the history down a row and
 * carries any barrier pattern, Block or BlockConfig already in progress into the new row 0.
 * tryGenerateBlock may then start a new block, chosen through weighted randomizers. After that,
 * the standard pass places single barriers column by column, subject to gap, dead-end and
 * turn-space checks. Init must run before generation and calls Awake itself; DirectionChanged and
 * OnScoreChange change which blocks may be drawn. Cells of 0 or 100 are passable and any other
 * value blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class Generator : MonoBehaviour 
{
    /// <summary>
    /// Depth of the row history: row 0 is the row being built and higher indices are older rows.
    /// checkFreeSpaceForTurn reads rows up to FreeRowsForTurnCount, so that setting must stay below
    /// this value.
    /// </summary>
    const int nLastRows = 10;

    /// <summary>
    /// Блоки, доступные для генерации
    /// </summary>
    [NonSerializedAttribute]
    public Block[] Blocks;

	/// <summary>
	/// Количество колонок платформ
	/// </summary>
	[NonSerialized]
	public int ColsInARow; 

	/// <summary>
	/// Дистанция, до следующего поворота, на которой спавнятся препятствия
	/// </summary>
	[NonSerialized]
	public int directionChangeDistance;
	/// <summary>
	/// Отступ, который создает "зону без препятствовать" перед поворотом
	/// </summary>
	public int NoBarriersZoneBeforeDirectionChange = 6;
	/// <summary>
	/// Отступ, который создает "зону без препятствовать" после поворот
	/// </summary>
	public int NoBarriersZoneAfterDirectionChange = 1;

    /// <summary>
    /// Минимальный зазор между препятствоми в одно колонке
    /// </summary>
	public int barrierMinGap;
	public float FreeRowsForTurnSpeedStep;
    /// <summary>
    /// Количество свободных столбцов для поворота
    /// </summary>
	public int FreeRowsForTurnCount;
	/// <summary>
	/// Определяет вероятность спавна в новом ряду
	/// </summary>
	public float BarrierProbability;
	/// <summary>
	/// Глубина спавна
	/// </summary>
	public int BarrierCheckDepthInc;
    /// <summary>
    /// Сколько пустых рядов создаются перед спавном блока
    /// </summary>
	public int BeforeBlockEmptyGap;
	/// <summary>
	/// Сколько пустых рядов создаются после спавна блока
	/// </summary>
	public int AfterBlockEmptyGap;

    [Space(5)]
    public float OldBlocksWeight;
    public float NewBlocksWeight;
    public float StandartGenWeight;
    public float BeginningGenWeight;
    /// <summary>
    /// Candidate configs for the new-block modes; OnScoreChange keeps only those whose
    /// StartScore/EndScore window contains the score in the randomizers built from them.
    /// </summary>
    public BlockConfig[] BlockConfigs;
    public BlockConfig[] BeginningBlockConfigs;

    [Space(5)] // OldBlocks
    public bool EnableOldBlocks = true;
    public bool EnableNewBlocks = true;
    public bool EnabledStandartGeneration = true;
    public int BlockUpdateRate = 5;
    [Space(5)] // Debug
    public BlockConfig ForceGenerateBlock;


    /// <summary>
    /// Конфиг препятствий
    /// </summary>
	public string[] barriersConfig = new string[] { "1", "1,1", "1,2", "1,2,2,1", "1,2,1", "1,2,3,2,1", "1,3,2,2,1", "1,2,2,3,2,2,1" }; 
	
    /// <summary>
    /// Препятства доступные для генерации
    /// </summary>
	int[][] barriers;

	/// <summary>
	/// Индексы текущих препятствий
	/// </summary>
	int[] currentBarriersIndex;

	/// <summary>
	/// Per column, the index into barriers of the pattern being emitted, or -1 when the column has
	/// none; currentBarriersIndex counts down through that pattern.
	/// </summary>
	int[] currentBarriers;

	/// <summary>
	/// Текущий спавнимый блок
	/// </summary>
	Block[] currentBlocks;
	/// <summary>
	/// Позиция в текущем спавнимом блоке
	/// </summary>
	int[] currentBlocksIndex;

    /// <summary>
    /// The weighted randomizer
    /// </summary>
    WeightedRandomizer<int> genRandomizer;
    /// <summary>
    /// Indexed by ColsInARow - 2, so entry 0 holds the configs usable on a two-column track and is
    /// read with platforms[0].
    /// </summary>
    WeightedRandomizer<BlockConfig>[] blockConfigRandomizers;
    WeightedRandomizer<Block> blocksRandomizer;
    WeightedRandomizer<BlockConfig>[] beginningBlocksRandomizer;

	/// <summary>
	/// Сумма
	/// </summary>
	int[] sum;

	/// <summary>
	/// Distance from last barrier
	/// </summary>
	int[] rowsSinceLastBarrier;

	/// <summary>
	/// Maintain count of number of attempts to generate new barrier/platform in same column
	/// </summary>
	int generatedInTheSameCol;
	/// <summary>
	/// Column of the last standard barrier, or -1 after Init; together with generatedInTheSameCol
	/// it blocks two consecutive placements in one column.
	/// </summary>
	int lastGeneratedColIndex;

	/// <summary>
	/// указывает нужно ли генерировать блоки
	/// </summary>
	bool canGenerateBlock;

    /// <summary>
    /// Count of impassable cells in row 0. prepare resets it, and blocks and barriers raise it; the
    /// standard pass stops once it reaches maxSumRow.
    /// </summary>
    int sumRow;

    private BlockConfig currentBlockConfig;

    public BlockConfig CurrentBlockConfig
    {
        get
        {
            return currentBlockConfig;
        }
    }

    /// <summary>
    /// Сгенерированные строки
    /// </summary>
    [NonSerialized]
	public int [][] lastRows;
	[NonSerialized]
	public string[][] debugMessages;

	/// <summary>
	/// Rows still forced empty before or after a BlockConfig. EmptyRowsGeneretedInARow counts the
	/// current run of empty rows, so both gaps subtract rows that are already empty.
	/// </summary>
	int EmptyRowsLeft = 0;
	int EmptyRowsGeneretedInARow = 0;

    [NonSerialized]
    public BlockPlatformsRow CurrentBlockPlatformRow;

    /// <summary>
    /// A negative marker, so the "&gt; 0" barrier checks ignore platform-block cells while
    /// isPassable still counts them as blocking.
    /// </summary>
    public static int PLATFORM_BLOCK_INDEX = -228;

    public Spawner spawner;
	public bool BecnchmarkMode;
	
	List<BlockConfig> keysToRemove = new List<BlockConfig>(10);

    private bool _isAwake = false;
    private bool beginningBlockFlag;
    private bool isDirBeginning;
    private int blockConfigRowIndex;
    private Level lvl;
    private int curLvlBlockIndex;

    /// <summary>
    /// The _isAwake guard makes this idempotent, because Init calls it directly and Unity calls it
    /// too. Per-column arrays are sized by spawner.MaxColsInARow, so ColsInARow may vary up to that
    /// limit.
    /// </summary>
    void Awake()
    {
        if (_isAwake)
            return;
        _isAwake = true;

        initBlocks();
        initBarriers();

		int cols = spawner.MaxColsInARow;

        this.currentBarriersIndex = new int[cols];
        this.currentBarriers = new int[cols];
        this.currentBlocks = new Block[cols];
        this.currentBlocksIndex = new int[cols];

		this.sum = new int[cols];
		this.rowsSinceLastBarrier = new int[cols];

		lastRows = new int[nLastRows][];
		debugMessages = new string[nLastRows][];

		for (int i = 0; i < nLastRows; i++)
        {
			lastRows[i] = new int[cols];
			debugMessages[i] = new string[cols];
		}

        // Keys of the mode randomizer: 1 is the standard barrier pass, 2 an old-style Block and 3
        // a BlockConfig. Key 4, the beginning configs, is only added by DirectionChanged. A
        // disabled mode gets no key at all.
        var weights = new Dictionary<int, float>();

        if (EnabledStandartGeneration)
        {
            weights.Add(1, StandartGenWeight);
        }

        if (EnableOldBlocks)
        {
            weights.Add(2, OldBlocksWeight);
        }

        if (EnableNewBlocks)
        {
            weights.Add(3, NewBlocksWeight);
        }

        genRandomizer = WeightedRandomizer.From(weights);
    }


    /// <summary>
    /// Fills one randomizer per column count from 2 to MaxColsInARow. A config is included when its
    /// platforms entry for that count is enabled and its StartScore is not positive; OnScoreChange
    /// refines the sets later.
    /// </summary>
    private void fillBlockConfigRandomizer(WeightedRandomizer<BlockConfig>[] randomizer, BlockConfig[] blocks)
    {
        for (int i = 0; i <= GameController.Instance.Spawn.MaxColsInARow - 2; i++)
        {
            var list = new Dictionary<BlockConfig, float>();
            foreach (var blockConfig in blocks)
            {
                if (blockConfig != null && !blockConfig.platforms[i].isDisabled && blockConfig.StartScore <= 0)
                    list.Add(blockConfig, blockConfig.Probability);
            }
            randomizer[i] = WeightedRandomizer.From(list);
        }
    }

    private void initBlocks()
    {
        blockConfigRandomizers = new WeightedRandomizer<BlockConfig>[3];
        beginningBlocksRandomizer = new WeightedRandomizer<BlockConfig>[3];

        fillBlockConfigRandomizer(blockConfigRandomizers, BlockConfigs);
        fillBlockConfigRandomizer(beginningBlocksRandomizer, BeginningBlockConfigs);

        // Blocks are the Block components found under this object's parent, weighted by their
        // Probability.
        Blocks = transform.parent.GetComponentsInChildren<Block>();

        var dict = new Dictionary<Block, float>();
        foreach (var block in Blocks)
        {
            dict.Add(block, block.Probability);
        }
        blocksRandomizer = WeightedRandomizer.From(dict);
    }

	/// <summary>
	/// Turns each comma-separated entry of barriersConfig into an int pattern; for example,
	/// "1,2,3,2,1" becomes {1,2,3,2,1}. An entry that fails to parse is left as 0, which isPassable
	/// treats as empty.
	/// </summary>
	void initBarriers()
    {
		barriers = new int[barriersConfig.Length][];

		for (int i = 0; i < barriersConfig.Length; i++)
        {
			string [] row = barriersConfig[i].Split(',');
			barriers[i] = new int[row.Length];

			for (int j = 0; j < row.Length; j++)
				Int32.TryParse(row[j], out barriers[i][j]);
		}
	}

	/// <summary>
	/// Resets every per-run state to start a fresh track. It re-filters the block randomizers for
	/// score 0, reloads barrierMinGap from settings and drops the beginning-mode key 4. Init leaves
	/// currentBarriers at 0 rather than -1, so the first prepare takes the barrier branch,
	/// decrements the index to -1 and marks the column free.
	/// </summary>
	public void Init()
    {
        Awake();
		for (int i = 0; i < currentBarriersIndex.Length; i++)
        {
			currentBarriersIndex[i] = 0;
			currentBarriers[i] = 0;
			currentBlocks[i] = null;
			currentBlocksIndex[i] = 0;
			sum[i] = 0;
			rowsSinceLastBarrier[i] = 0;
		}

		for (int i = 0; i < nLastRows; i++ )
        {
			for (int j = 0; j < currentBarriersIndex.Length; j++)
            {
				lastRows[i][j] = 0;
				debugMessages[i][j] = string.Empty;
			}
		}

		OnScoreChange(0);

        barrierMinGap = (int)SettingsStorage._["spawn_min_gap"];

		generatedInTheSameCol = 0;
		lastGeneratedColIndex = -1;

        CurrentBlockPlatformRow = null;

        currentBlockConfig = null;
        blockConfigRowIndex = -1;

        EmptyRowsGeneretedInARow = 0;
		EmptyRowsLeft = 0;

        sumRow = 0;

        beginningBlockFlag = false;
        isDirBeginning = false;

        if (genRandomizer._weights.ContainsKey(4))
            genRandomizer._weights.Remove(4);

        lvl = spawner.CurrentLevel;
        curLvlBlockIndex = 0;
    }

    /// <summary>
    /// Aborts every per-column block and barrier pattern at a turn. It adds the beginning-mode
    /// weight (key 4) for the next draw, unless the previous turn already produced a beginning
    /// block or the next direction is dangerous.
    /// </summary>
    public void DirectionChanged()
    {
        for (int i = 0; i < currentBlocks.Length; i++)
        {
            currentBlocks[i] = null;
            currentBarriers[i] = -1;
        }
        isDirBeginning = true;

        if (beginningBlockFlag)
        {
            beginningBlockFlag = false;
        }
        else if (spawner.dirChanger.IsNextDirDangerous == false)
        {
            if (!genRandomizer._weights.ContainsKey(4))
                genRandomizer._weights.Add(4, BeginningGenWeight);
        }
    }

	public void ClearCurrentBarriers()
    {
		for (int i = 0; i < this.lastRows[0].Length; i++)
        {
			this.lastRows[0][i] = 0;
			this.currentBarriers[i] = -1;
		}

		EmptyRowsGeneretedInARow = 0;
	}
	
	/// <summary>
	/// With a level assigned, barriers are always allowed; otherwise they start only after more
	/// than ColsCountChangeOffset rows in the current direction.
	/// </summary>
	public bool CanBeBarrieresGeneratedAfter()
    {
        if (spawner.CurrentLevel)
            return true;

	    return spawner.SpawnedRowsInADirection > spawner.ColsCountChangeOffset;
	}

	/// <summary>
	/// Keeps a no-barrier zone before the next turn. For example, with directionChangeDistance 40,
	/// ColsInARow 4, an incline next, NoBarriersZoneBeforeDirectionChange 6, no danger and
	/// blockHeight 3, the limit is 40 - (4 + 6 + 0 + 2) = 28. When the next direction is not an
	/// incline, the column terms reduce to 1, so a height-1 row gives 40 - 1 = 39.
	/// </summary>
	public bool CanBeBarrieresGeneratedBefore(int blockHeight = 1)
    {
        if (spawner.CurrentLevel)
            return true;

	    return spawner.SpawnedRowsInADirection < (directionChangeDistance - (ColsInARow + (!spawner.dirChanger.IsNextDirIncline ? -ColsInARow + 1 : NoBarriersZoneBeforeDirectionChange) 
            + (spawner.dirChanger.IsNextDirDangerous ? 2 : 0) + blockHeight - 1));
	}

    /// <summary>
    /// Draws one generation mode, then tries to start a Block (key 2) or a BlockConfig (key 3 or 4)
    /// in row 0. It does nothing while a BlockConfig is running, or while prepare has cleared
    /// canGenerateBlock because an old Block is still being emitted. A block that would cross a
    /// no-barrier zone is also dropped.
    /// </summary>
    private void tryGenerateBlock()
    {      
        int randomNumber = genRandomizer.TakeOne();

        // Key 4 gets only this one draw after a direction change, whatever mode the draw picks.
        if (isDirBeginning)
        {
            genRandomizer._weights.Remove(4);
            isDirBeginning = false;
        }

        Block block = null;
        if (canGenerateBlock && currentBlockConfig == null)
        {
            if (randomNumber == 2)
            {
                if (EnableOldBlocks)
                    block = getBlock();
            }
        }
        else
            return;

        if (block != null)
        {
            if (!CanBeBarrieresGeneratedAfter() || !CanBeBarrieresGeneratedBefore(block.Height))
                return;

            // Writes the Block's first row and marks every column in which it sets a barrier by
            // setting currentBarriersIndex to -1. Setting currentBlocksIndex to 1 makes prepare
            // continue from the block's second row.
            for (int i = 0; i < ColsInARow; i++)
            {
                lastRows[0][i] = block[0][i];
                debugMessages[0][i] = block.ToString();

                if (!isPassable(lastRows[0][i]))
                    sumRow++;

                if (lastRows[0][i] > 0)
                    currentBarriersIndex[i] = -1;

                currentBlocksIndex[i] = 1;
                currentBlocks[i] = block;
            }
        }
        else
        {
            if (currentBlockConfig != null)
                return;

            BlockConfig blockConfig = null;

            if (EnableNewBlocks)
            {
                if (randomNumber == 3)
                {
                    blockConfig = getBlockConfig(blockConfigRandomizers);
                }
                else if (randomNumber == 4)
                {
                    blockConfig = getBlockConfig(beginningBlocksRandomizer);
                }
            }

            if (blockConfig != null)
            {
                // A config without platforms for the current column count is skipped.
                if (blockConfig.platforms[ColsInARow - 2].isDisabled)
                    return;

                // Empty rows still needed before the config. For example, with BeforeBlockEmptyGap
                // 3 and one empty row already made, this is 2; it never goes below 0. These rows
                // are added to the height used for the zone check.
                int emptyRowsLeft = BeforeBlockEmptyGap - EmptyRowsGeneretedInARow;

                if (emptyRowsLeft < 0)
                    emptyRowsLeft = 0;

                if (!CanBeBarrieresGeneratedAfter() || !CanBeBarrieresGeneratedBefore(blockConfig.GetHeight(ColsInARow - 2) + emptyRowsLeft))
                    return;

                // Remembers the beginning block, so the next DirectionChanged does not add key 4
                // again.
                if (randomNumber == 4)
                    beginningBlockFlag = true;

                currentBlockConfig = blockConfig;

                if (blockConfigRowIndex != -1)
                {
                    Debug.LogError("Block " + currentBlockConfig + " not ended " + blockConfigRowIndex);
                }

                blockConfigRowIndex = 0;

                // With no gap needed, the first platform row is used now. Otherwise the current
                // row is written empty and counts as one of the gap rows, hence the -1.
                if (emptyRowsLeft <= 0)
                {
                    CurrentBlockPlatformRow = currentBlockConfig[ColsInARow - 2][blockConfigRowIndex];
                    blockConfigRowIndex++;
                }
                else
                    EmptyRowsLeft = emptyRowsLeft - 1;

                // Every column raises sumRow, which pushes it past maxSumRow, so the standard pass
                // places no barriers in this row.
                for (int i = 0; i < ColsInARow; i++)
                {
                    lastRows[0][i] = (emptyRowsLeft > 0) ? 0 : PLATFORM_BLOCK_INDEX;
                    debugMessages[0][i] = currentBlockConfig.name;

                    sum[i]++;
                    sumRow++;
                    currentBarriersIndex[i] = -1;
                }

                if (lvl)
                {
                    curLvlBlockIndex++;
                }
            }
        }
    }

    /// <summary>
    /// ForceGenerateBlock overrides everything. With a level, the level's blocks are returned in
    /// order and null once they run out; otherwise a weighted draw is made for the current column
    /// count, with a bounds check.
    /// </summary>
    private BlockConfig getBlockConfig(WeightedRandomizer<BlockConfig>[] randomizer)
    {
        if (ForceGenerateBlock != null)
            return ForceGenerateBlock;

        if (lvl)
        {
            if (curLvlBlockIndex >= lvl.Blocks.Length)
                return null;

            return lvl.Blocks[curLvlBlockIndex];
        }
        else
        {
            if (ColsInARow - 2 < 0 || ColsInARow - 2 >= randomizer.Length)
            {
                Debug.LogError(ColsInARow);
                return null;
            }

            return randomizer[ColsInARow - 2].TakeOne();
        }
    }

    /// <summary>
    /// Draws a Block and lays it out for the current width and turn space. It is rejected when it
    /// needs more columns than the track has.
    /// </summary>
    private Block getBlock()
    {
        Block blockPrefab = blocksRandomizer.TakeOne();

        blockPrefab.Generate(ColsInARow, FreeRowsForTurnCount);

        if (blockPrefab.MinColsWidth > ColsInARow)
            return null;

        return blockPrefab;
    }

	/// <summary>
	/// Advances to a new row 0. It steps the active BlockConfig, shifts the history, continues each
	/// column's running block or barrier pattern into row 0, and recomputes sum and sumRow.
	/// </summary>
	void prepare()
    {
        sumRow = 0;
		this.canGenerateBlock = true;
        IsLastBlockRow = false;

        // Pending gap rows delay the config. When its rows are used up, the config ends and
        // AfterBlockEmptyGap rows are scheduled, minus any empty rows already in the run.
        if ((currentBlockConfig != null) && (EmptyRowsLeft <= 0))
        {
            if (blockConfigRowIndex < currentBlockConfig.GetHeight(ColsInARow - 2))
            {
                IsLastBlockRow = blockConfigRowIndex == currentBlockConfig.GetHeight(ColsInARow - 2)-1;
                CurrentBlockPlatformRow = currentBlockConfig[ColsInARow - 2][blockConfigRowIndex];
                blockConfigRowIndex++;
            }
            else
            {
                CurrentBlockPlatformRow = null;
                currentBlockConfig = null;
                blockConfigRowIndex = -1;

                if (AfterBlockEmptyGap > 0)
                {
                    EmptyRowsLeft = AfterBlockEmptyGap - EmptyRowsGeneretedInARow;
                }
            }
        }

		for (int i = 0; i < this.ColsInARow; i++)
        {
			//считает сумму элементов в колонке
			this.sum[i] = 0;

			// Shifts column i from the oldest row down, and counts blocking cells in rows 1 to
			// barrierMinGap into sum[i]; a non-zero sum later keeps new barriers out of that
			// column.
			for (int j = lastRows.GetLength(0) - 1; j > 0; j--)
			{
				//сдвигает элементы в колонке на один вниз
				this.lastRows[j][i] = this.lastRows[j-1][i];
				// When j reaches 1, row 0 has just been copied into row 1, so the new row 0 can be
				// filled.
				if (j == 1) // prepare for predicting algorihm
				{
					// The column stays empty when it has nothing in progress, or while gap rows
					// are pending.
					if (
                        currentBarriers[i] == -1 && 
                        currentBlocks[i] == null && 
                        this.currentBlockConfig == null 
                        || (EmptyRowsLeft > 0)
                        )
					{
						this.lastRows[0][i] = 0;
					}
					else if (currentBlocks[i] != null)
					{
						// While an old Block still has rows, no new block may start. Its row i is
						// read as a whole, and then only its cell for column i is used.
						if (currentBlocksIndex[i] < currentBlocks[i].Height)
						{
							canGenerateBlock = false;
							int[] block = currentBlocks[i][currentBlocksIndex[i]];
							this.lastRows[0][i] = block[i];
							currentBlocksIndex[i]++;
						}
						else
						{
							this.lastRows[0][i] = 0;
							currentBlocks[i] = null;
						}
					}
					else if (currentBlockConfig != null)
					{
						if (blockConfigRowIndex <= currentBlockConfig.GetHeight(ColsInARow - 2))
						{
                            lastRows[0][i] = PLATFORM_BLOCK_INDEX;

                            if (CurrentBlockPlatformRow[i].prefab)
							    debugMessages[0][i] = CurrentBlockPlatformRow[i].prefab.name;
                            else
                                debugMessages[0][i] = "b";

						}
						else
						{
							lastRows[0][i] = 0;
						}
					}
					else
					{
					    // Patterns are emitted backwards: placement writes the last element, and
					    // each later row reads the previous one. For example, "1,2,3,2,1" fills
					    // five rows; then the index reaches -1 and the column is freed.
					    currentBarriersIndex[i]--;

					    if (currentBarriersIndex[i] < 0)
					    {
						    currentBarriers[i] = -1;
						    lastRows[0][i] = 0;
					    }
					    else
					    {
						    lastRows[0][i] = barriers[currentBarriers[i]][currentBarriersIndex[i]];
					    }

					}
				}

				//сумма элементов в колонке в первых n строках
				if (j <= barrierMinGap)
					if (!isPassable(lastRows[j][i]))
						this.sum[i]++;
			}

			// sumRow counts the new row 0 before any new block or barrier is added.
			if (!isPassable(this.lastRows[0][i]))
				this.sumRow++;
		}
	}

	/// <summary>
	/// Returns the column just before the leftmost one that has gone without a barrier for more
	/// than a quarter of directionChangeDistance; column 0 wraps to the last column. The loop
	/// increments before use, so that overdue column is checked first. With no overdue column, the
	/// start is random.
	/// </summary>
	int getStartColIndex(){
		int startIndex = -1;
		// Check for leftmost column that is most eligible for n-row skip
		for (int i = 0; i < this.ColsInARow; i++){
			if (this.rowsSinceLastBarrier[i] > directionChangeDistance/4){
				startIndex = (i == 0 ? ColsInARow : i) - 1;
				break;
			}
		}
		if (startIndex == -1){
			startIndex = Randomizer.Range(0, this.ColsInARow);;
		}
		return startIndex;
	}

    [NonSerialized]
    public bool IsLastBlockRow;

    /// <summary>
    /// Produces one row. It consumes a pending gap row if there is one; otherwise it optionally
    /// starts a block and then runs the standard pass. noBlocks suppresses new blocks but not
    /// patterns or blocks already in progress.
    /// </summary>
    public void BarriersGenerate(bool noBlocks = false)
    {
		for (int i = 0; i < this.ColsInARow; i++) 
			debugMessages[0][i] = string.Empty;

		prepare();

		// Gap rows zero the column sums, so the gap itself does not block barriers later in that
		// column.
		if (EmptyRowsLeft > 0)
        {
			EmptyRowsLeft--;

			for (int i = 0; i < ColsInARow; i++)
				sum[i] = 0;

			EmptyRowsGeneretedInARow++;
		}
		else
        {      
            // Benchmark mode writes a fixed value at column 1 and skips generation.
            if (BecnchmarkMode)
		    {
                lastRows[0][1] = 1;
		        return;
		    }

            if (!noBlocks)
			    tryGenerateBlock();

            // Increment the EmptyRowsGeneratedInARow variable
            if (sumRow == 0)
            {
                EmptyRowsGeneretedInARow++;
            }
            else
            {
                EmptyRowsGeneretedInARow = 0;
            }

			int startColIndex = getStartColIndex();

			/*бежит по i последней строки (ряду) вправо-влево начиная с col-ой колонки*/
			int maxSumRow = ColsInARow > 3 ? ColsInARow - 2 : ColsInARow-1;

            // At most ColsInARow - 2 blocking cells per row when there are more than three
            // columns, otherwise ColsInARow - 1; for example, 5 columns give 3 and 3 columns give
            // 2. The loop visits each column at most once, starting after startColIndex and
            // wrapping to 0.
            int itteration = 0;
            if (EnabledStandartGeneration)
            {
                while (itteration++ < ColsInARow && sumRow < maxSumRow)
                {
                    if ((startColIndex = (startColIndex + 1)) == ColsInARow)
                    {
                        startColIndex = 0;
                    }
#region "Standard Algorithm"

                    // Counted for every visited column, even one that is skipped.
                    this.rowsSinceLastBarrier[startColIndex]++;

                    /*Проверят наличие барьера*/
                    if (lastRows[0][startColIndex] > 0)
                        continue;
                    /*Проверяечет вероятность появление барьера в следующем ряду*/

                    float rnd = Randomizer.value;
                    if (this.sum[startColIndex] > 0 || (rnd > BarrierProbability && rowsSinceLastBarrier[startColIndex] < directionChangeDistance / 4))
                    {
                        // Skipped because of a recent barrier within barrierMinGap rows (1a), or
                        // by the random roll while the column is not overdue (1b).
                        debugMessages[0][startColIndex] = sum[startColIndex] > 0 ? "1a " + sum[startColIndex] : "1b";
                    }
                    else if ((generatedInTheSameCol = lastGeneratedColIndex == startColIndex ? generatedInTheSameCol + 1 : 0) >= 1 && itteration < ColsInARow)
                    {
                        // The previous placement was in this column; the repeat is refused except
                        // on the last iteration.
                        debugMessages[0][startColIndex] = (generatedInTheSameCol >= 1) ? "2a" : "2b";
                    }
                    /*проверяет нет ли дедэнда*/
                    else if (checkDeadend(1, startColIndex))
                    {
                        // A barrier here would leave no open path from row 1 into row 0.
                        debugMessages[0][startColIndex] = "DE";
                    }
                    else if (checkFreeSpaceForTurn(0, startColIndex)) continue;
                    else
                    {
                        // Starts a random pattern at its last element; prepare emits the rest in
                        // later rows.
                        lastGeneratedColIndex = startColIndex;

                        int barrierTypeIndex = Randomizer.Range(0, this.barriers.Length);
                        this.currentBarriers[startColIndex] = barrierTypeIndex;
                        this.currentBarriersIndex[startColIndex] = barriers[barrierTypeIndex].Length - 1;
                        this.lastRows[0][startColIndex] = barriers[barrierTypeIndex][currentBarriersIndex[startColIndex]];

                        sumRow++;
                        EmptyRowsGeneretedInARow = 0;

                        this.sum[startColIndex]++;
                        rowsSinceLastBarrier[startColIndex] = 0;
                        this.debugMessages[0][startColIndex] = "_" + sumRow;

                        if (sumRow == ColsInARow)
                            Debug.LogError("sumrow == cols " + sumRow);
                    }

#endregion
                }
            }
		}
	}

	/// <summary>
	/// Only 0 and 100 let the player through; negative values such as PLATFORM_BLOCK_INDEX block.
	/// </summary>
	bool isPassable(int value)
	{
		// На самом деле, четвертой блок:{{{}}} тоже проходим
		// но даже он настолько маленький, что перепрыгивать край руками выйдет дороже и дольше
		// чем один нормальный длинный ролик

		return value == 0 || value == 100;
	}

    /// <summary>
    /// Проверяет нет ли дедэнда на всем остальном пути
    /// </summary>
    /// <param name="rowIndex"></param>
    /// <param name="colIndex"></param>
    /// <returns></returns>
    bool checkDeadend(int rowIndex, int colIndex)
	{
		// Walks sideways along row rowIndex from colIndex, stopping at a blocked cell, and looks
		// for a passable cell in the row below. For example, with row 1 = [0,0,1] and row 0 =
		// [1,x,0], checking column 1 finds row 0 blocked at column 0 and row 1 blocked at column
		// 2, so the result is true. A single-column track always returns true.
		bool deadend = true;
		// Проверка влево от текущей позиции
		for (int j = colIndex - 1; j >= 0; j--)
		{
			if (!isPassable(this.lastRows[rowIndex][j]))
				break;

			if (isPassable(this.lastRows[rowIndex-1][j]))
			{
				deadend = false;
				break;
			}
		}

		if (deadend)
		{
			// Проверка вправо от текущей позиции
			for (int j = colIndex + 1; j < this.ColsInARow; j++)
			{
				if (!isPassable(this.lastRows[rowIndex][j]))
					break;
					
				if (isPassable(this.lastRows[rowIndex-1][j]))
				{
					deadend = false;
					break;
				}
			}
		}
		return deadend;
	}

	/// <summary>
	/// True when a side neighbour in the row blocks; with useRandom it also needs a 5% roll. For
	/// non-negative column indices, both branches give the same result.
	/// </summary>
	bool checkSpawnOpportunity(int rowIndex, int colIndex, bool useRandom = false, bool strict = false)
	{
		if (!strict)
		return ((!useRandom || Randomizer.value <= 0.05f) 
				&& ((colIndex < this.ColsInARow-1 && !isPassable(this.lastRows[rowIndex][colIndex+1])) || (colIndex != 0 && !isPassable(this.lastRows[rowIndex][colIndex-1])))
				);
		return ((!useRandom || Randomizer.value <= 0.05f) 
				&& ((colIndex < this.ColsInARow-1 && !isPassable(this.lastRows[rowIndex][colIndex+1])) || (colIndex > 0 && !isPassable(this.lastRows[rowIndex][colIndex-1])))
                );
	}

	/// <summary>
	/// Проверяет достаточно ли места для поворота после спавна
	/// </summary>
	/// <returns><c>true</c>, if free space for turn was checked, <c>false</c> otherwise.</returns>
	/// <param name="rowIndex">Row index.</param>
	/// <param name="colIndex">Col index.</param>
	bool checkFreeSpaceForTurn(int rowIndex, int colIndex)
	{
		// True when a passable side neighbour in row 0 hits a blocking cell within the next
		// FreeRowsForTurnCount older rows, which would leave too little room to turn; the caller
		// then skips the column. For example, with a count of 2 at column 1, a left column of 0,
		// 0, 1 in rows 0 to 2 gives true and "TL2".
		bool isFreeSpace = false;
		int newRowIndex = rowIndex + FreeRowsForTurnCount;
		if (colIndex >= 1 && isPassable(lastRows[rowIndex][colIndex - 1]))
		{
			// Проверка непреграды слева
			for (int i = rowIndex + 1; i <= newRowIndex; i++)
			{
				if (!isPassable(lastRows[i][colIndex - 1]))
				{
					isFreeSpace = true;
					debugMessages[rowIndex][colIndex] = "TL" + i;
					break;
				}
			}
		}

		if (!isFreeSpace && colIndex < ColsInARow - 1 && isPassable(lastRows[rowIndex][colIndex + 1]))
		{
			// Проверка непреграды справа
			for (int i = rowIndex + 1; i <= newRowIndex; i++)
			{
				if (!isPassable(lastRows[i][colIndex + 1]))
				{
					isFreeSpace = true;
					debugMessages[rowIndex][colIndex] = "TR" + i;
					break;
				}
			}
		}
		return isFreeSpace;
	}

    /// <summary> Обновить настройки генератора в зависимости от очкив игрока </summary>
    void UpdateBlockConfigsToScore(int score, BlockConfig[] blocks, WeightedRandomizer<BlockConfig>[] randomizer)
    {
        // For each column count, it removes configs outside their score window and adds those
        // inside it. Removals are collected first because the dictionary can't change while it is
        // being enumerated. An EndScore of 0 or less means no upper bound. For example, with Start
        // 100 and End 500, a score of 50 excludes the config, 300 includes it and 600 removes it.
        for (int col = 0; col <= GameController.Instance.Spawn.MaxColsInARow - 2; col++)
        {
            keysToRemove.Clear();

            foreach (var pair in randomizer[col]._weights)
            {
                if ((pair.Key.EndScore > 0 && score > pair.Key.EndScore)
                    || (score < pair.Key.StartScore))
                {
                    keysToRemove.Add(pair.Key);
                }
            }

            foreach (var c in keysToRemove)
            {
                // Удаляем те, у которых не в разрешенном окружении
                randomizer[col]._weights.Remove(c);
            }

            foreach (var blockConfig in blocks)
            {
                if (blockConfig == null)
                    continue;

                if (blockConfig.platforms[col].isDisabled)
                    continue;

                // Добавляем те, которые есть в разрешенном окружении
                var start = blockConfig.StartScore;
                var end = blockConfig.EndScore;

                // Если очки игрока больше или равны начальным очка платформы 
                // и меньше или равны конечным очкам платформы, то добавляем платформу
                // в обстановку
                if (score >= start)
                {
                    if (score <= end || end <= 0 )
                    {
                        if (!randomizer[col]._weights.ContainsKey(blockConfig))
                            randomizer[col]._weights.Add(blockConfig, blockConfig.Probability);
                    }
                }
            }
        }
    }


    public void OnScoreChange(int score)
    {
        UpdateBlockConfigsToScore(score, BlockConfigs, blockConfigRandomizers);
        UpdateBlockConfigsToScore(score, BeginningBlockConfigs, beginningBlocksRandomizer);
    }
}
